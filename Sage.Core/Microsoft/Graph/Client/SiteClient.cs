/*
 * Reads SharePoint site data through Graph. Both public methods fetch a site as a JObject through
 * GetSite, which wraps the request in telemetry, and each picks one property from it.
 */
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Microsoft.Graph.Telemetry;
using Sage.Core.Services.Telemetry;

namespace Sage.Core.Microsoft.Graph.Client
{
    public class SiteClient : ISiteClient
    {
        private readonly IGraphRequest _request;
        private readonly ITelemetryService _telemetryService;

        public SiteClient(IGraphRequest request, ITelemetryService telemetryService)
        {
            _request = request;
            _telemetryService = telemetryService;
        }

        public async Task<string> GetRootHostName(SecureString token)
        {
            var site = await GetSite(token, nameof(GetRootHostName), "sites/root").ConfigureAwait(false);
            // Null-conditional access gives null when the site is missing (404) or lacks
            // siteCollection or hostname.
            return site?["siteCollection"]?["hostname"]?.Value<string>();
        }

        public async Task<string> GetSiteName(SecureString token, string groupId)
        {
            var site = await GetSite(token, nameof(GetSiteName), $"groups/{groupId}/sites/root").ConfigureAwait(false);
            return site?["name"]?.Value<string>();
        }

        private async Task<JObject> GetSite(SecureString token, string command, string path)
        {
            // The relative path is passed to GraphConfig.Url. A null or disabled telemetry service
            // runs the request directly.
            var response = await _telemetryService.Invoke(GetType().Name, command,
                () => _request.SendRequestWithClient(GraphConfig.Url(path), token, _HttpMethod.GET)).ConfigureAwait(false);
            return response?.DeserializeObject<JObject>();
        }
    }
}
