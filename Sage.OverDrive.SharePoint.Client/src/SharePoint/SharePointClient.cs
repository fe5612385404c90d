/*
 * Gives callers one entry point for list work on a single host and site, and hands each call to a
 * newly built client. Item, list and field operations go to a Graph-based client built from the
 * shared Graph request, the telemetry service, and the Graph base URI and version captured at
 * construction. Permission calls go to a CSOM client built from the host and site names. No token
 * is stored: each call carries its own MicrosoftApiToken and passes it straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Core.Microsoft.Graph.Client;
using Sage.OverDrive.SharePoint.Client.Csom;
using System.Threading.Tasks;
using Sage.OverDrive.SharePoint.Client.Graph;
using Sage.Core.Services.Telemetry;

namespace Sage.OverDrive.SharePoint.Client.SharePoint
{
	/// <summary>
	/// A ISharePoint client 
	/// </summary>
	public class SharePointClient : ISharePointClient
	{
		/// <summary>
		/// HostName is placed after the https scheme, so it must be a bare host name without a
		/// scheme.
		/// </summary>
		public const string HostUrlFormat = "https://{0}";
		/// <summary>
		/// Default row cap for GetAllItems; callers can pass a different cap.
		/// </summary>
		public const int SharePointQueryRowLimit = 5000;
		
		private ITelemetryService _telemetryService;

		/// <summary>
		/// Read once from GraphConfig in the constructor and handed to every Graph client built
		/// afterwards.
		/// </summary>
		private string _baseUri = string.Empty;
		private string _version = string.Empty;

		/// <summary>
		/// Only this dependency is checked: the constructor throws ArgumentNullException without
		/// it, while hostName, siteName and telemetryService are accepted as given.
		/// </summary>
		public IGraphRequest _graphSharePointRequest;

		public SharePointClient(IGraphRequest graphSharePointRequest, ITelemetryService telemetryService, string hostName, string siteName)
		{
			this.HostName = hostName;
			this.SiteName = siteName;

			_baseUri = GraphConfig.GraphApiUri;
			_version = GraphConfig.GraphApiVersion;
			_telemetryService = telemetryService;
			_graphSharePointRequest = graphSharePointRequest ?? throw new ArgumentNullException(nameof(graphSharePointRequest));
		}

		/// <summary>
		/// Gets the host name (server name).
		/// </summary>
		/// <value>The host name.</value>
		public string HostName { get; private set; }

		/// <summary>
		/// The name of the site in the SharePoint server (must not include leading fwd slash).
		/// </summary>
		/// <value>The name of the site.</value>
		public string SiteName { get; private set; }


		/// <summary>
		/// Gets the host URL.
		/// </summary>
		/// <value>The host URL.</value>
		public string HostUrl => string.Format(HostUrlFormat, HostName);

		/// <summary>
		/// Gets or sets the user agent used for all requests.
		/// </summary>
		public string UserAgent { get; set; }

		/// <summary>
		/// Creates or updates the data in the given list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="itemsToUpsert">The items.</param>
		public async Task UpsertItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpsert)
		{
			// A new Graph client per call means no client state carries over between operations;
			// only the request, telemetry service, URI and version are shared.
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			await graphClient.UpsertItems(microsoftApiToken, list, itemsToUpsert);
		}

		public async Task UpdateItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpdate)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			await graphClient.UpdateItems(microsoftApiToken, list, itemsToUpdate);
		}

		/// <summary>
		/// Deletes all items in the list.
		/// </summary>
		/// <param name="list">The list.</param>
		public async Task DeleteAllItems(MicrosoftApiToken microsoftApiToken, List list)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			await graphClient.DeleteAllItems(microsoftApiToken, list);
		}

		/// <summary>
		/// Adds the set of items simply (no upsert beahvior). 
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="items">The items.</param>
		public async Task AddItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> items)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			await graphClient.AddItems(microsoftApiToken, list, items);
		}

		/// <summary>
		/// Gets all items (up to 5000).  Since rows over 5000 are ignored
		/// you get the first 5000 or less using natural (storage) order.  Use
		/// the optional parameter if you want a different cap.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns></returns>
		public async Task<IEnumerable<ListItem>> GetAllItems(MicrosoftApiToken microsoftApiToken, List list, int maxRows = SharePointQueryRowLimit /* 5000 limit out of the box! */)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			// maxRows is passed through unchanged; its default is SharePointQueryRowLimit, 5000.
			return await graphClient.GetAllItems(microsoftApiToken, list, maxRows);
		}

		/// <summary>
		/// Make sure list is present and correct and create it if possible. If the list is present, any missing fields are
		/// added. No error checking is done to see if the types of the fields are correct if a field with that name is found.
		/// </summary>
		/// <param name="list"></param>
		public async Task<UpsertListResult> EnsureListPresent(MicrosoftApiToken microsoftApiToken, List list)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			return await graphClient.EnsureListPresent(microsoftApiToken, list);
		}

		
		/// <summary>
		/// Gets lists and their fields (except for the built-in fields).
		/// </summary>
		/// <returns></returns>
		public async Task<IEnumerable<List>> GetLists(MicrosoftApiToken microsoftApiToken)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			return await graphClient.GetLists(microsoftApiToken);
		}

		/// <summary>
		/// Deletes items from the list by ID.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="idsToDelete"></param>
		public async Task Delete(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToDelete)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			await graphClient.Delete(microsoftApiToken, list, idsToDelete);
		}

		/// <summary>
		/// Deletes all but the items specified in idsToKeep.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="idsToKeep"></param>
		public async Task DeleteExcept(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToKeep)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			await graphClient.DeleteExcept(microsoftApiToken, list, idsToKeep);
		}

		/// <summary>
		/// Deletes the lists.
		/// </summary>
		/// <param name="lists">The lists.</param>
		public async Task DeleteLists(MicrosoftApiToken microsoftApiToken, IEnumerable<List> lists)
		{
			var graphClient = new GraphSharePointClient(_graphSharePointRequest, _telemetryService, _baseUri, _version);
			 await graphClient.DeleteLists(microsoftApiToken, lists);
		}

		#region Permissions
		public Task BreakAndClearPermissions(MicrosoftApiToken microsoftApiToken, List list)
		{
			// Permissions go through CSOM rather than Graph, and only these calls use HostName and
			// SiteName.
			var csomClient = new CsomSharePointClient(
				HostName,
				SiteName);
			// The task is returned without await, so an exception from constructing the CSOM
			// client is thrown to the caller directly instead of being wrapped in a task as in the
			// async Graph methods above.
			return csomClient.BreakAndClearPermissions(microsoftApiToken, list);
		}

		public Task GrantPermissions(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> securityGroupNames)
		{
			var csomClient = new CsomSharePointClient(
				HostName,
				SiteName);
			// Same pattern as BreakAndClearPermissions: a new CSOM client per call and the task
			// passed back unawaited, with the group names handed over as given.
			return csomClient.GrantPermissions(microsoftApiToken, list, securityGroupNames);
		}
		#endregion
	}
}
