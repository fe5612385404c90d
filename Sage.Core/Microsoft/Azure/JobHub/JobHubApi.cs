/*
 * Sends a change notification to the JobHub service. A JSON body with the group id and the changed
 * resource types is posted to /api/notify under the hub root. The request carries a bearer token
 * and an x-client-id header. Any non-success status becomes the exception built by Http.Failure,
 * which receives the response body.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Utility;

namespace Sage.Core.Microsoft.Azure.JobHub
{
    /// <summary>
    /// Tells the JobHub service which resources of a group have changed.
    /// </summary>
    public class JobHubApi
    {
        private readonly string _clientId;
        private readonly string _bearerToken;
        private readonly string _hubApiUrl;

        public JobHubApi(string clientId, string bearerToken, string hubApiUrl)
        {
            _clientId = clientId;
            _bearerToken = bearerToken;
            // Trailing slashes are removed so that /api/notify is joined with exactly one slash.
            _hubApiUrl = hubApiUrl.TrimEnd('/');
        }

        public async Task Notify(string groupId, string[] resourceTypes)
        {
            var url = _hubApiUrl + "/api/notify";
            var body = new JObject { ["groupId"] = groupId, ["resourceTypes"] = new JArray(resourceTypes) };
            using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") })
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
                // TryAddWithoutValidation adds the custom header without the header parser's
                // format checks.
                request.Headers.TryAddWithoutValidation("x-client-id", _clientId);
                using (var response = await Http.Client.SendAsync(request).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw Http.Failure("POST", url, response.StatusCode, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                    }
                }
            }
        }
    }
}
