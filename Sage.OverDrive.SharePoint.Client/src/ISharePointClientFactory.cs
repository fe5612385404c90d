using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Services.Telemetry;

namespace Sage.OverDrive.SharePoint.Client
{
    /// <summary>
    /// CSOM client factory.
    /// </summary>
    public interface ISharePointClientFactory
    {
        /// <summary>
        /// Construct a new SharePoint v1 (CSOM) client.
        /// </summary>
        /// <param name="graphRequest"></param>
        /// <param name="telemetryService"></param>
        /// <param name="hostName">The root SharePoint/Office tenant name.</param>
        /// <param name="siteName">The root SharePoint site for the tenant: "my-sp-site".</param>
        ISharePointClient Create(
            IGraphRequest graphRequest,
            ITelemetryService telemetryService,
            string hostName,
            string siteName);
    }
}
