/*
 * Builds a fresh SharePointClient from the supplied Graph request, telemetry service, host and
 * site on every call, keeping no state of its own.
 */
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Services.Telemetry;

namespace Sage.OverDrive.SharePoint.Client
{
	/// <summary>
	/// A factory to create ISharePointClient instances.
	/// </summary>
	/// <seealso cref="ISharePointClientFactory" />
	public class DefaultSharePointClientFactory : ISharePointClientFactory
	{
		public ISharePointClient Create(IGraphRequest graphRequest, ITelemetryService telemetryService, string hostName, string siteName)
		{
			return new SharePoint.SharePointClient(graphRequest, telemetryService, hostName, siteName);
		}
	}
}
