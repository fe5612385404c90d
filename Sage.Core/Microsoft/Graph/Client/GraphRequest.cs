/*
 * Sends authenticated Graph HTTP requests and wraps their bodies for JSON reading. GraphRequest
 * builds a fresh message for each attempt and asks its optional GraphRetryStrategy whether a
 * failed status is worth another try. It turns a final 404 into null and throws on other failures.
 * GraphResponse deserialises the bytes and, for collections, walks the @odata.nextLink pages by
 * calling back into the same IGraphRequest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Core.Common.Security;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Utility;

namespace Sage.Core.Microsoft.Graph.Client
{
    public interface IGraphRequest
    {
        /// <summary>
        /// Sends a request with a bearer token; the body goes as JSON (a byte array as it is).
        /// Returns null for 404. Any other failure throws with Data["StatusCode"] set to the
        /// <see cref="HttpStatusCode"/>; a timeout throws <see cref="TaskCanceledException"/>.
        /// </summary>
        Task<IGraphResponse> SendRequestWithClient(string url, SecureString bearerToken, _HttpMethod method, object body = null);
    }

    public interface IGraphResponse
    {
        byte[] Content { get; }

        /// <summary>
        /// The JSON content as T; default when there is no content.
        /// </summary>
        T DeserializeObject<T>();

        /// <summary>
        /// The items of a collection (value[]), following @odata.nextLink through the request.
        /// </summary>
        IEnumerable<T> DeserializeGroup<T>(SecureString token, IGraphRequest request);
    }

    public class GraphResponse : IGraphResponse
    {
        /// <summary>
        /// DateParseHandling.None keeps date-like strings as strings while JSON is read into
        /// JObject and JToken, so values typed as string keep their exact text.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public GraphResponse(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; }

        public T DeserializeObject<T>()
        {
            // A success with no body, such as a 204, reads as default.
            return Content == null || Content.Length == 0
                ? default
                : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Content), Settings);
        }

        public IEnumerable<T> DeserializeGroup<T>(SecureString token, IGraphRequest request)
        {
            var items = new List<T>();
            IGraphResponse page = this;
            // Paging stops when a page is null (there is no next link, or the next link answered
            // 404) or has an empty body. A page without value[] adds no items, but its next link
            // is still followed.
            while (page?.DeserializeObject<JObject>() is JObject collection)
            {
                if (collection["value"] is JArray values)
                {
                    items.AddRange(values.ToObject<List<T>>(JsonSerializer.Create(Settings)));
                }

                var nextLink = (string)collection["@odata.nextLink"];
                page = string.IsNullOrEmpty(nextLink)
                    ? null
                    : request.SendRequestWithClient(nextLink, token, _HttpMethod.GET).GetAwaiter().GetResult();
            }
            return items;
        }
    }

    /// <summary>
    /// Sends Graph requests over HTTP, retrying as its <see cref="GraphRetryStrategy"/> allows (none without one).
    /// </summary>
    public class GraphRequest : IGraphRequest
    {
        private readonly GraphRetryStrategy _retryStrategy;

        public GraphRequest()
            : this(null)
        {
        }

        public GraphRequest(GraphRetryStrategy retryStrategy)
        {
            _retryStrategy = retryStrategy;
        }

        public async Task<IGraphResponse> SendRequestWithClient(string url, SecureString bearerToken, _HttpMethod method, object body = null)
        {
            for (var attempt = 0; ; attempt++)
            {
                // A new HttpRequestMessage is built on every attempt, since HttpClient will not
                // send the same message twice.
                using (var request = CreateRequest(url, bearerToken, method, body))
                using (var response = await Http.Client.SendAsync(request).ConfigureAwait(false))
                {
                    // The body is read before the status check so that a failure can carry it.
                    var content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        return new GraphResponse(content);
                    }

                    var retryAfter = response.Headers.RetryAfter;
                    // The wait hint is the Retry-After delta, or else its date minus now, which
                    // may be negative. The attempt count starts at 0 for the first send.
                    if (_retryStrategy != null && _retryStrategy.ShouldRetry(response.StatusCode, attempt, retryAfter?.Delta ?? retryAfter?.Date - DateTimeOffset.UtcNow, out var delay))
                    {
                        Trace.WriteLine($"Graph {method} {url} answered {(int)response.StatusCode}; retrying in {delay.TotalMilliseconds} ms.");
                        await Task.Delay(delay).ConfigureAwait(false);
                        continue;
                    }

                    // The 404 check comes only after the retry decision, so a strategy set to
                    // retry 404 uses up its retries before null is returned.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }

                    throw Http.Failure(method.ToString(), url, response.StatusCode, content);
                }
            }
        }

        private static HttpRequestMessage CreateRequest(string url, SecureString bearerToken, _HttpMethod method, object body)
        {
            var request = new HttpRequestMessage(new HttpMethod(method.ToString()), url);
            if (bearerToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SecureStringHelper.convertToUnSecureString(bearerToken));
            }

            // A byte array is sent as raw octet-stream. Any other body, a string included, is
            // serialised as JSON with default settings rather than Settings.
            if (body is byte[] bytes)
            {
                request.Content = new ByteArrayContent(bytes);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            else if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return request;
        }
    }
}
