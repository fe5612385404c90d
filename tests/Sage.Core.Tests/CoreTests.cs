/*
 * Tests the Graph client layer against FakeServer: retries and error handling in GraphRequest,
 * paging through nextLink, token refresh and caching in AuthenticationHelper, group lookup and
 * creation in GraphExcelClient, and the hash helper. Each test starts its own server, whose
 * handler chooses a response from the request line and body. It then checks both the result and
 * the server's recorded Requests, which is how retry counts and the exact shape of each request
 * are checked. GraphConfig.GraphApiUri is static, so the group tests set it to the current server
 * before building a client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Common.Client.Security.OAuth;
using Sage.Core.Common.Retry;
using Sage.Core.Common.Security;
using Sage.Core.Cryptography;
using Sage.Core.Microsoft.Graph;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Model;
using Xunit;

namespace Sage.Core.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Tokens are passed to the request API as SecureString, so the text is copied in one
        /// character at a time.
        /// </summary>
        private static SecureString Token(string text)
        {
            var token = new SecureString();
            foreach (var c in text)
            {
                token.AppendChar(c);
            }
            return token;
        }

        /// <summary>
        /// Exponential backoff with extra codes to retry. The 404 test shows that a retried status
        /// gives four requests in all before the client gives up.
        /// </summary>
        private static GraphRequest Retrying(params int[] codes)
        {
            return new GraphRequest(new GraphRetryStrategy(BackOffStrategy.ExponentialBackoff, 3, 1, codes));
        }

        [Fact]
        public async Task NotFoundGivesNullEvenAfterRetriesOnNotFound()
        {
            using (var server = new FakeServer((request, body) => (404, "{\"error\":{\"code\":\"itemNotFound\"}}")))
            {
                // A plain GraphRequest makes a single request and turns a 404 into null instead of
                // throwing.
                Assert.Null(await new GraphRequest().SendRequestWithClient(server.Uri + "/v1.0/x", Token("t"), _HttpMethod.GET));
                Assert.Null(await Retrying(404).SendRequestWithClient(server.Uri + "/v1.0/x", Token("t"), _HttpMethod.GET));
                // One request from the plain client plus four from the retrying one: even when 404
                // is a retry code, it ends in null rather than an exception.
                Assert.Equal(1 + 4, server.Requests.Count);
            }
        }

        [Theory]
        [InlineData(429)]
        [InlineData(503)]
        public async Task ThrottlingAndServerErrorsAreRetriedUntilSuccess(int status)
        {
            // The counter lives in the closure: calls 1 and 2 get the status and call 3 gets 200.
            // A 429 carries Retry-After: 0, so the retries do not wait.
            var calls = 0;
            using (var server = new FakeServer((request, body) => ++calls < 3 ? (status, "") : (200, "{\"name\":\"ok\"}")))
            {
                // No extra codes are passed; 429 and 503 are still retried.
                var response = await Retrying().SendRequestWithClient(server.Uri + "/v1.0/x", Token("t"), _HttpMethod.POST, body: new { a = 1 });
                Assert.Equal("ok", (string)response.DeserializeObject<JObject>()["name"]);
                // The body is serialised the same way on each attempt, so all three recorded
                // requests are equal.
                Assert.Equal(Enumerable.Repeat("POST /v1.0/x {\"a\":1}", 3), server.Requests);
            }
        }

        [Fact]
        public async Task UnauthorizedThrowsWithStatusCodeWithoutRetry()
        {
            using (var server = new FakeServer((request, body) => (401, "{\"error\":{\"code\":\"InvalidAuthenticationToken\",\"message\":\"expired\"}}")))
            {
                // A 401 is thrown at once as HttpRequestException. The status is in
                // Data["StatusCode"] and the Graph error code is in the message; the single
                // recorded request shows there was no retry.
                var error = await Assert.ThrowsAsync<HttpRequestException>(() => Retrying().SendRequestWithClient(server.Uri + "/v1.0/x", Token("t"), _HttpMethod.GET));
                Assert.Equal(HttpStatusCode.Unauthorized, error.Data["StatusCode"] as HttpStatusCode?);
                Assert.Contains("InvalidAuthenticationToken", error.Message);
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public async Task CollectionsFollowNextLink()
        {
            // The variable is declared first so the handler can read server.Uri to build an
            // absolute nextLink; the handler runs only after the constructor has assigned it.
            FakeServer server = null;
            server = new FakeServer((request, body) => request.EndsWith("page=2")
                ? (200, "{\"value\":[{\"id\":\"3\",\"fields\":{\"od_id\":\"c\"}}]}")
                : (200, "{\"value\":[{\"id\":\"1\",\"fields\":{\"od_id\":\"a\"}},{\"id\":\"2\",\"fields\":{\"od_id\":\"b\"}}],\"@odata.nextLink\":\"" + server.Uri + "/v1.0/items?page=2\"}"));
            using (server)
            {
                var request = new GraphRequest();
                var token = Token("t");
                var response = await request.SendRequestWithClient(server.Uri + "/v1.0/items?expand=fields", token, _HttpMethod.GET);
                // DeserializeGroup uses the token and request to follow @odata.nextLink and joins
                // the pages: two items from the first page and one from page 2. Each item's fields
                // can be read by name.
                var items = response.DeserializeGroup<ListItem>(token, request).ToList();
                Assert.Equal(new[] { "a", "b", "c" }, items.Select(i => (string)i["od_id"]));
                Assert.Equal("3", items[2].Id);
            }
        }

        [Fact]
        public async Task TokenIsRefreshedThroughTheCacheAndThenServedFromIt()
        {
            // Only a refresh with token r1 succeeds; any other grant gets 400 invalid_grant.
            using (var server = new FakeServer((request, body) => body.Contains("refresh_token=r1")
                ? (200, "{\"token_type\":\"Bearer\",\"access_token\":\"a2\",\"refresh_token\":\"r2\",\"expires_in\":\"3600\",\"resource\":\"https://graph\"}")
                : (400, "{\"error\":\"invalid_grant\"}")))
            {
                // The cache already holds access token a1, valid for two more minutes. The first
                // call still returns a2, so a token that close to expiry is refreshed rather than
                // used.
                var helper = new AuthenticationHelper("https://graph", server.Uri, "client", new Uri("urn:ietf:wg:oauth:2.0:oob"))
                {
                    TokenCache = "{\"refreshToken\":\"r1\",\"accessTokens\":{\"https://graph\":{\"token\":\"a1\",\"expiresOnUtc\":\"" + DateTime.UtcNow.AddMinutes(2).ToString("o") + "\"}}}"
                };
                Assert.Equal("a2", SecureStringHelper.convertToUnSecureString(await helper.GetTokenAsync(AuthenticationBehaviour.IgnoreTokenCacheErrors)));
                // The second call is served from the cache, which is why the server saw only one
                // request.
                Assert.Equal("a2", SecureStringHelper.convertToUnSecureString(await helper.GetTokenAsync(AuthenticationBehaviour.IgnoreTokenCacheErrors)));
                // The refresh also replaces the cached refresh token with the new one.
                Assert.Equal("r2", (string)JObject.Parse(helper.TokenCache)["refreshToken"]);
                Assert.Single(server.Requests);
                // The refresh is a form POST to the common token endpoint, with the fields in this
                // order.
                Assert.StartsWith("POST /common/oauth2/token grant_type=refresh_token&refresh_token=r1&client_id=client&resource=https", server.Requests[0]);

                helper.TokenCache = "{\"refreshToken\":\"revoked\"}";
                // A refused refresh surfaces the server's invalid_grant as an
                // HttpRequestException, even with IgnoreTokenCacheErrors.
                var refused = await Assert.ThrowsAsync<HttpRequestException>(() => helper.GetTokenAsync(AuthenticationBehaviour.IgnoreTokenCacheErrors, "dataset"));
                Assert.Contains("invalid_grant", refused.Message);
                helper.TokenCache = "not json";
                // A cache that is not JSON still throws InvalidOperationException under
                // IgnoreTokenCacheErrors.
                await Assert.ThrowsAsync<InvalidOperationException>(() => helper.GetTokenAsync(AuthenticationBehaviour.IgnoreTokenCacheErrors));
            }
        }

        /// <summary>
        /// The listing holds a security group s1 and a unified group g1 with the same identifier.
        /// g1 is used when its install id is missing or matches "install-a"; another install id
        /// throws GroupLinkedToOtherMachineException.
        /// </summary>
        [Theory]
        [InlineData(null, "g1")]
        [InlineData("install-a", "g1")]
        [InlineData("install-b", null)]
        public async Task ExistingGroupIsUsedUnlessLinkedToAnotherInstall(string storedInstallId, string expectedId)
        {
            // The install id is written as a JSON null or as a quoted string.
            var group = "{\"value\":[{\"id\":\"s1\",\"securityEnabled\":true,\"sageGlobalIdentifier\":\"gid\"},{\"id\":\"g1\",\"groupTypes\":[\"Unified\"],\"sageGlobalIdentifier\":\"gid\",\"sageInstallId\":" + (storedInstallId == null ? "null" : "\"" + storedInstallId + "\"") + "}]}";
            using (var server = new FakeServer((request, body) => (200, group)))
            {
                GraphConfig.GraphApiUri = server.Uri;
                var client = new GraphExcelClient(new GraphRequest(), false, "me");
                // A local function, so both branches call with the same arguments.
                Task<string> Act() => client.GetOrInitializeGroupAsync(Token("t"), "Sage - Co", "gid", "install-a", new { Version = "1.2.0.0" });
                if (expectedId == null)
                {
                    await Assert.ThrowsAsync<GroupLinkedToOtherMachineException>(Act);
                }
                else
                {
                    Assert.Equal(expectedId, await Act());
                }
                // Only the filtered GET is sent: an existing group is neither created nor updated,
                // and s1 is skipped.
                Assert.Equal(new[] { "GET /v1.0/groups?$filter=sageGlobalIdentifier%20eq%20'gid'" }, server.Requests);
            }
        }

        [Fact]
        public async Task MissingGroupIsCreatedWithItsMetadata()
        {
            // The GET finds no groups, so the client goes on to create one. Every non-GET request
            // gets 201 with id "new".
            using (var server = new FakeServer((request, body) => request.StartsWith("GET") ? (200, "{\"value\":[]}") : (201, "{\"id\":\"new\"}")))
            {
                GraphConfig.GraphApiUri = server.Uri;
                var id = await new GraphExcelClient(new GraphRequest(), false, "me").GetOrInitializeGroupAsync(Token("t"), "Sage - Co 1", "gid", "inst", new { Version = "1.2.0.0" });
                Assert.Equal("new", id);
                // mailNickname keeps only the letters and digits of the display name; the
                // identifier and install id travel as group properties.
                Assert.Equal("POST /v1.0/groups {\"mailNickname\":\"SageCo1\",\"groupTypes\":[\"Unified\"],\"mailEnabled\":true,\"securityEnabled\":false,\"sageGlobalIdentifier\":\"gid\",\"sageInstallId\":\"inst\",\"displayName\":\"Sage - Co 1\"}", server.Requests[1]);
                // The metadata object passed in is written as a text file in the new group's
                // drive.
                Assert.Equal("PUT /v1.0/groups/new/drive/root:/sageData/_groupMetadata.txt:/content {\"Version\":\"1.2.0.0\"}", server.Requests[2]);
            }
        }

        [Fact]
        public void InstallIdHashIsSha256OfUtf8Text()
        {
            // Only the first 16 Base64 characters of the digest are compared; "utf8" selects how
            // the text is turned into bytes.
            Assert.Equal("ungWv48Bz+pBQUDe", Convert.ToBase64String(Cryptography.Cryptography.Hash("abc", "utf8", Algorithm.SHA256)).Substring(0, 16));
        }
    }
}
