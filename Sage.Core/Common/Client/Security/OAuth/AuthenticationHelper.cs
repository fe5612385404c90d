/*
 * Gets an OAuth access token for one resource without user interaction. GetTokenAsync reads the
 * JSON TokenCache and returns a cached access token if it still has more than five minutes to run.
 * Otherwise it posts the cached refresh token to the authority's token endpoint. The new access
 * token, its expiry and any replacement refresh token are written back to TokenCache only in
 * memory, so whoever owns that text must save it after a call. An empty or unreadable cache is
 * treated as holding nothing, which leads to the no-sign-in exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Core.Common.Security;
using Sage.Core.Utility;

namespace Sage.Core.Common.Client.Security.OAuth
{
    public enum AuthenticationBehaviour
    {
        /// <summary>An unreadable token cache is taken as empty.</summary>
        IgnoreTokenCacheErrors
    }

    /// <summary>
    /// Gets access tokens for one resource silently from a token cache, redeeming the cached
    /// refresh token at the authority when no cached access token is still valid.
    /// </summary>
    public class AuthenticationHelper
    {
        /// <summary>
        /// A cached token with five minutes or less left is refreshed; for example, one expiring in
        /// 4 minutes triggers a refresh.
        /// </summary>
        private static readonly TimeSpan MinimumValidity = TimeSpan.FromMinutes(5);

        private readonly string _resourceUrl;
        private readonly string _authorityUri;
        private readonly string _clientId;

        public AuthenticationHelper(string resourceUrl, string authorityUri, string clientId, Uri redirectUri)
        {
            _resourceUrl = resourceUrl;
            // Trailing slashes are removed so that the token path added later is joined with
            // exactly one slash.
            _authorityUri = authorityUri.TrimEnd('/');
            _clientId = clientId;
        }

        /// <summary>
        /// The serialised token cache: {"refreshToken":"…","accessTokens":{"resource":{"token":"…","expiresOnUtc":"…"}}}.
        /// </summary>
        public string TokenCache { get; set; }

        /// <summary>
        /// Returns an access token for the resource, updating <see cref="TokenCache"/> when a new one was fetched.
        /// Throws when the cache holds no sign-in or the authority refuses the refresh token.
        /// </summary>
        public async Task<SecureString> GetTokenAsync(AuthenticationBehaviour behaviour, string cacheKey = null)
        {
            var cache = ReadCache();
            // The expiry is converted to UTC before comparing, whatever kind the value was read
            // with.
            if (cache.AccessTokens.TryGetValue(_resourceUrl, out var cached) && cached.ExpiresOnUtc.ToUniversalTime() - DateTime.UtcNow > MinimumValidity)
            {
                return SecureStringHelper.ToSecureString(cached.Token);
            }

            if (string.IsNullOrEmpty(cache.RefreshToken))
            {
                // cacheKey is used only to name the sign-in in this message.
                throw new InvalidOperationException($"No stored sign-in{(cacheKey == null ? string.Empty : " for " + cacheKey)}; an interactive sign-in is required.");
            }

            // This is the token endpoint of the common tenant, below the authority root.
            var url = _authorityUri + "/common/oauth2/token";
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = cache.RefreshToken,
                ["client_id"] = _clientId,
                ["resource"] = _resourceUrl
            });
            using (var response = await Http.Client.PostAsync(url, form).ConfigureAwait(false))
            {
                // The body is read before the status check so that a failure can include it.
                var content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw Http.Failure("POST", url, response.StatusCode, content);
                }

                var result = JObject.Parse(Encoding.UTF8.GetString(content));
                var token = (string)result["access_token"];
                // If the reply has no new refresh token, the old one is kept.
                cache.RefreshToken = (string)result["refresh_token"] ?? cache.RefreshToken;
                cache.AccessTokens[_resourceUrl] = new CachedToken
                {
                    Token = token,
                    ExpiresOnUtc = DateTime.UtcNow.AddSeconds(result.Value<double>("expires_in"))
                };
                // The whole cache, including tokens for other resources, is rewritten only after a
                // successful refresh.
                TokenCache = JsonConvert.SerializeObject(cache);
                return SecureStringHelper.ToSecureString(token);
            }
        }

        private CacheData ReadCache()
        {
            CacheData cache = null;
            try
            {
                // Malformed JSON is caught below and handled like an empty cache.
                cache = string.IsNullOrEmpty(TokenCache) ? null : JsonConvert.DeserializeObject<CacheData>(TokenCache);
            }
            catch (JsonException)
            {
            }

            cache = cache ?? new CacheData();
            // A cache with no accessTokens object still gets an empty dictionary, so lookups and
            // stores need no null checks.
            cache.AccessTokens = cache.AccessTokens ?? new Dictionary<string, CachedToken>();
            return cache;
        }

        /// <summary>
        /// This is the shape of the serialised TokenCache; the attribute names match its JSON keys.
        /// </summary>
        private class CacheData
        {
            [JsonProperty("refreshToken")]
            public string RefreshToken { get; set; }

            [JsonProperty("accessTokens")]
            public Dictionary<string, CachedToken> AccessTokens { get; set; }
        }

        /// <summary>
        /// One access token and its expiry, stored in AccessTokens under the resource URL.
        /// </summary>
        private class CachedToken
        {
            [JsonProperty("token")]
            public string Token { get; set; }

            [JsonProperty("expiresOnUtc")]
            public DateTime ExpiresOnUtc { get; set; }
        }
    }
}
