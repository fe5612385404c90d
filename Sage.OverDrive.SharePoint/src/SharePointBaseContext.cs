/*
 * Holds the state shared by SharePoint contexts derived from it: the adapter, data context and
 * service provider given at construction, plus an API token, a SharePoint client and a schema
 * manager that are set only once Initialise has run. The public Initialise and DisposeAsync calls
 * only forward to the virtual OnInitialise and OnDisposeAsync, so derived contexts extend setup
 * and cleanup by overriding those. The Office 365 context and Graph context provider are not
 * cached; they are read again from the data context's connectivity context on every access.
 * Reauthenticate depends on that Graph context provider also implementing ISyncStateContext.
 */
using System;
using System.Threading.Tasks;
using Sage.Core.Services.Schema;
using Sage.Core.Services.Schema.AzureBlobStorage;
using Sage.Core.Services.Schema.Overdrive;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Sage.OverDrive.SharePoint.Client;
using Sage.OverDrive.SharePoint.Schema;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.SharePoint
{
	/// <summary>
	/// Represents the base context for SharePoint operations providing common functionality
	/// </summary>
	internal class SharePointBaseContext : ISupportsAsyncInitialisation, IDisposableAsync
	{
		#region Fields

		/// <summary>
		/// Assigned to the SharePoint client's UserAgent in OnInitialise, so requests made through
		/// that client carry this value.
		/// </summary>
		private const string SharePointUserAgent = "ISV|Sage|OverDrive/1.2";

		/// <summary>
		/// An empty JSON array
		/// </summary>
		protected const string EmptyJsonArray = "[]";

		#endregion

		#region Constructors
		/// <summary>
		/// Initialises a new instance of the <see cref="SharePointBaseContext"/> class
		/// </summary>
		/// <param name="adapter">The <see cref="SharePointConnectivityAdapter"/> that created this instance</param>
		/// <param name="context">The <see cref="DataContext"/> representing the context of the data exchange</param>
		/// <param name="serviceProvider">An <see cref="IServiceProvider"/> implementation that allows for other service to be retrieved</param>
		public SharePointBaseContext(SharePointConnectivityAdapter adapter, DataContext context, IServiceProvider serviceProvider)
		{
			Adapter = adapter;
			Context = context;
			// Kept only until OnInitialise replaces it with the provider passed there; until then
			// SharePointClientFactory and SchemaService resolve through this constructor-supplied
			// provider.
			ServiceProvider = serviceProvider;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the <see cref="SharePointConnectivityAdapter"/> that created this instance
		/// </summary>
		public SharePointConnectivityAdapter Adapter { get; }

		/// <summary>
		/// Gets the <see cref="DataContext"/> representing the context of the data exchange
		/// </summary>
		public DataContext Context { get; }

		/// <summary>
		/// Gets the <see cref="IServiceProvider"/> implementation that allows for other service to be retrieved
		/// </summary>
		/// <remarks>When a new instance of this class is instantiated, this is a reference to the <see cref="IServiceProvider"/> that was used within the constructor.</remarks>
		public IServiceProvider ServiceProvider { get; private set; }

		/// <summary>
		/// Gets the <see cref="Office365ConnectivityContext"/> for the current <see cref="SharePointBaseContext.Context"/>
		/// </summary>
		protected Office365ConnectivityContext Office365Context => Context.ConnectivityContext.GetOffice365Context();

		/// <summary>
		/// Gets the <see cref="IGraphContextProvider"/> for the current <see cref="SharePointBaseContext.Context"/>
		/// </summary>
		protected IGraphContextProvider GraphContextProvider => Office365Context.GraphContext;

		/// <summary>
		/// Gets or sets a <see cref="IMicrosoftApiToken"/> instance that exchanges the identity token used for authentication with targeted service
		/// </summary>
		protected IMicrosoftApiToken MicrosoftApiToken { get; set; }

		/// <summary>
		/// Gets or sets a <see cref="ISharePointClient"/> instance that proxies calls to the MS Graph SharePoint API
		/// </summary>
		protected Client.ISharePointClient SharePointClient { get; private set; }

		/// <summary>
		/// Gets a <see cref="Data.Exchange.GraphExcelAPI.Model.IOneDriveClient"/> instance that proxies calls to the MS Graph OneDrive API
		/// </summary>
		protected Data.Exchange.GraphExcelAPI.Model.IOneDriveClient OneDriveClient { get; private set; }

		/// <summary>
		/// Gets or sets a <see cref="ISharePointSchemaManager"/> instance that manages SharePoint item schema
		/// </summary>
		protected ISharePointSchemaManager SchemaManager { get; private set; }

		/// <summary>
		/// Gets the registered <see cref="ISharePointClientFactory"/> service from the current <see cref="ServiceProvider"/> instance
		/// </summary>
		protected ISharePointClientFactory SharePointClientFactory => ServiceProvider.GetService<ISharePointClientFactory>();

		/// <summary>
		/// Gets the registered <see cref="ISchemaService"/> service from the current <see cref="ServiceProvider"/> instance
		/// </summary>
		protected Core.Services.Schema.ISchemaService SchemaService => ServiceProvider.GetService<Core.Services.Schema.ISchemaService>();

		#endregion

		#region Methods

		/// <summary>
		/// This method is called when this instance is being disposed of and should perform any cleanup necessary
		/// </summary>
		/// <returns>A <see cref="Task"/> instance that represents the asynchronous operation</returns>
		public Task DisposeAsync()
		{
			return OnDisposeAsync();
		}

		/// <summary>
		/// This method is called when this instance is being initialised
		/// </summary>
		/// <param name="serviceProvider">An <see cref="IServiceProvider"/> implementation that can retrieve services</param>
		/// <returns>A <see cref="Task"/> instance that represents the asynchronous operation</returns>
		public Task Initialise(IServiceProvider serviceProvider)
		{
			// The adapter awaits this before returning a context, so the client and schema manager
			// are set before the engine uses the context.
			return OnInitialise(serviceProvider);
		}

		/// <summary>
		/// Reauthenticate to <see cref="ISyncStateContext"/> instance
		/// to get a new sync state.
		/// </summary>
		/// <returns>A <see cref="Task"/> result.</returns>
		public Task Reauthenticate()
		{
			// The cast throws InvalidCastException if the Graph context provider does not also
			// implement ISyncStateContext.
			return ((ISyncStateContext)GraphContextProvider).Reauthenticate();
		}

		/// <summary>
		/// This method is called when this instance is being initialised
		/// </summary>
		/// <param name="serviceProvider">An <see cref="IServiceProvider"/> implementation that can retrieve services</param>
		/// <returns>A <see cref="Task"/> instance that represents the asynchronous operation</returns>
		protected virtual Task OnInitialise(IServiceProvider serviceProvider)
		{
			// A token registered with the provider takes precedence; a new MicrosoftApiToken over
			// the data context is built only when the provider returns null.
			MicrosoftApiToken = serviceProvider.GetService<IMicrosoftApiToken>();
			if (MicrosoftApiToken == null)
			{
				MicrosoftApiToken = new MicrosoftApiToken(Context);
			}

			// Must be assigned before the client and schema manager are created below, because
			// SharePointClientFactory and SchemaService resolve through ServiceProvider on each
			// read.
			ServiceProvider = serviceProvider;

			// create SharePoint client
			SharePointClient = SharePointClientFactory.Create(
				new Core.Microsoft.Graph.Client.GraphRequest(new Core.Microsoft.Graph.Client.GraphRetryStrategy()),
				null,
				GraphContextProvider.HostName,
				GraphContextProvider.RootSiteName);
			// The client is created from the registered factory with a new retry-enabled Graph
			// request and the Graph context's host name and root site name. The user agent is set
			// on the client only after it has been created.
			SharePointClient.UserAgent = SharePointUserAgent;

			// initialise schema manager
			SchemaManager =
				serviceProvider.GetService<ISharePointSchemaManager>() ??
				new SharePointSchemaManager(SharePointClient, SchemaService, Context.Dataset);

			// The schema manager is built after the client because the fallback
			// SharePointSchemaManager takes SharePointClient, the schema service and the dataset.
			// A registered ISharePointSchemaManager takes precedence over that fallback. The
			// returned value is just an already completed task.
			return Task.FromResult(false);
		}

		/// <summary>
		/// This method is called when this instance is being disposed of and should perform any cleanup necessary
		/// </summary>
		/// <returns>A <see cref="Task"/> instance that represents the asynchronous operation</returns>
		protected virtual Task OnDisposeAsync()
		{
			// Nothing to release at this level, so a completed task is returned; derived contexts
			// override this to add cleanup.
			return Task.FromResult(false);
		}

		#endregion
	}
}
