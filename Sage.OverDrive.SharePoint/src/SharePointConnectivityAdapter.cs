/*
 * Serves as the exchange engine's entry point for the SharePoint adapter. It supplies identity,
 * display text and logo, and builds a context for each download, upload or reset. Each of those
 * operations wraps the adapter in a new SharePointServiceProvider, constructs the matching context
 * with it, awaits Initialise with that same provider, and then returns the context, or for a reset
 * runs Reset on it. Graph sign-in settings are loaded from and saved to the IObjectStore resolved
 * through the adapter's services. Approval-status services are cached per dataset identifier for
 * the adapter's lifetime, and the adapter answers requests for IApprovalsStatusServiceProvider
 * with itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sage.Data.Exchange;
using Sage.OverDrive.Office365;
using Sage.OverDrive.SharePoint.Properties;
using Sage.Data.Exchange.Model;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.OverDrive.SharePoint.Client;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.SharePoint
{
	/// <summary>
	/// Represents a connectivity adapter for interfacing with SharePoint files and folders using the Microsoft Graph API.
	/// </summary>
	[ConnectivityAdapter]
	public class SharePointConnectivityAdapter : ConnectivityAdapter, IConnectivityContextProvider, IApprovalsStatusServiceProvider
	{
		#region Constants
		/// <summary>
		/// The unique id of the SharePoint Online connectivity adapter
		/// </summary>
		public const string AdapterId = "Sage.OverDrive.SharePoint";

		#endregion

		#region Fields
		/// <summary>
		/// Keyed by dataset identifier. Entries are never removed, so each dataset keeps the
		/// service created on its first request, bound to the Graph context of the connectivity
		/// context passed at that time.
		/// </summary>
		private readonly Dictionary<string, ApprovalsStatusService> _approvalStatus = new Dictionary<string, ApprovalsStatusService>();
		#endregion

		#region Methods
		/// <summary>
		/// Get the <see cref="Config"/> for connecting to Microsoft Graph API.
		/// </summary>
		/// <returns>A <see cref="Config"/> instance or null if not configured.</returns>
		public Config GetConfig()
		{
			// Returns whatever OfficeConfigHelper reads from the object store; per the summary,
			// that is null when no settings have been saved.
			return OfficeConfigHelper.LoadConfig(GetService<IObjectStore>());
		}

		/// <summary>
		/// Save the <see cref="Config"/> for connecting to Microsoft Graph API.
		/// </summary>
		/// <param name="config">Authentication config for Microsoft Graph API.</param>
		public void SaveConfig(Config config)
		{
			// Writes through the same object store that GetConfig reads, so a later GetConfig sees
			// these settings.
			OfficeConfigHelper.SaveConfig(GetService<IObjectStore>(), config);
		}


		/// <summary>
		/// Get an <see cref="IConnectivityContext"/> representing the connection to the SharePoint service
		/// </summary>
		/// <param name="context">The <see cref="DataContext"/> representing the context of the parent data exchange</param>
		/// <param name="isResetting">Is the current data exchange in use for resetting a catalog?</param>
		/// <returns>An <see cref="IConnectivityContext"/> instance</returns>
		public async Task<IConnectivityContext> GetConnectivityContext(DataContext context, bool isResetting = false)
		{
			// Each call builds and initialises a new connectivity context over a new service
			// provider, passing isResetting through unchanged.
			var connectivityContext = new Office365ConnectivityContext(context);
			await connectivityContext.Initialise(GetServices(), isResetting);

			return connectivityContext;
		}

		/// <summary>
		/// Get an <see cref="IApprovalsStatusService"/> representing the interface to the approval status process
		/// </summary>
		/// <param name="context">The <see cref="IConnectivityContext"/> representing the connection to the Office 365 services</param>
		/// <param name="dataset">The <see cref="IDataset"/> representing the current dataset for approvals status</param>
		/// <returns>An <see cref="IApprovalsStatusService"/> instance</returns>
		public IApprovalsStatusService GetApprovalsStatusService(IConnectivityContext context, IDataset dataset)
		{
			ApprovalsStatusService approvalStatus;
			// Worked case: the first call for identifier "A" creates and stores a service over the
			// given context's Graph context. A second call for "A" returns that stored instance,
			// even if it passes a different connectivity context.
			if (!_approvalStatus.TryGetValue(dataset.Identifier, out approvalStatus))
			{
				// The cast requires the connectivity context to be an
				// Office365ConnectivityContext; any other implementation throws
				// InvalidCastException here.
				approvalStatus = new ApprovalsStatusService(((Office365ConnectivityContext)context).GraphContext, dataset);
				_approvalStatus.Add(dataset.Identifier, approvalStatus);
			}
			return approvalStatus;
		}  
		#endregion

		#region ConnectivityAdapter implementation

		/// <summary>
		/// When overridden, this method should return the unique id of the connectivity adapter
		/// </summary>
		/// <returns>The id of the connectivity adapter</returns>
		protected override string OnGetId()
		{
			// The same constant is public, so callers can match this adapter's id without creating
			// an instance.
			return AdapterId;
		}

		/// <summary>
		/// When overridden, this method should return the name of the connectivity adapter
		/// used by user interface components
		/// </summary>
		/// <returns>The name of the connectivity adapter</returns>
		protected override string OnGetName()
		{
			// Name, description and logo all come from the assembly's resources rather than from
			// configuration.
			return Resources.AdapterName;
		}

		/// <summary>
		/// When overridden, this method should return the description of the connectivity adapter
		/// used by user interface components
		/// </summary>
		/// <returns>The description of the connectivity adapter</returns>
		protected override string OnGetDescription()
		{
			return Resources.AdapterDescription;
		}

		/// <summary>
		/// When overridden, this method should return an <see cref="System.Drawing.Image"/> representing the logo of the connectivity adapter
		/// </summary>
		/// <returns>The logo of the connectivity adapter</returns>
		protected override System.Drawing.Image OnGetLogo()
		{
			return Resources.ico_connectivity_adapter_48x48;
		}

		/// <summary>
		/// When overridden, this method should perform any initialisation necessary by the connectivity adapter
		/// </summary>
		/// <remarks>This method is called only once per lifetime of the connectivity adapter, namely the first
		/// time that the connectivity adapter is instanced by the system process</remarks>
		protected override void OnInitialise()
		{
			// no services for now
		}

		/// <summary>
		/// When overridden, this method should perform any un-initialisation necessary by the connectivity adapter
		/// </summary>
		protected override void OnUninitialise()
		{
		}

		/// <summary>
		/// When overridden, this method should create and return an <see cref="IConnectivityManagementContext"/> instance.
		/// </summary>
		/// <param name="context">The <see cref="DataContext"/> representing the context of the parent data exchange</param>
		/// <returns>An <see cref="IConnectivityManagementContext"/> instance or <see langword="null"/> if 
		/// no connectivity management is supported by the connectivity adapter</returns>
		protected override Task<IConnectivityManagementContext> OnCreateConnectivityManagement(DataContext context)
		{
			// Returning null tells the engine that this adapter offers no connectivity management.
			return Task.FromResult<IConnectivityManagementContext>(null);
		}

		/// <summary>
		/// When overridden, this method creates and returns an instance of an <see cref="IDataSyncDownloadContext"/> that when invoked,
		/// will download any changes from the instance of the connectivity adapters external or <b>eu</b> dataset
		/// </summary>
		/// <param name="context">The <see cref="DataContext"/> representing the context of the parent data exchange</param>
		/// <returns>An <see cref="IDataSyncDownloadContext"/> instance or <see langword="null"/> is the connectivity adapter 
		/// does not support downloading</returns>
		protected override async Task<IDataSyncDownloadContext> OnCreateDownload(DataContext context)
		{
			// One provider instance is used for both the constructor and Initialise. Because of
			// that, the context keeps the same provider after OnInitialise replaces its
			// ServiceProvider.
			var services = GetServices();
			var syncContext = new SharePointDownloadContext(this, context, services);
			await syncContext.Initialise(services);

			return syncContext;
		}

		/// <summary>
		/// When overridden, this method creates and returns an instance of an <see cref="IFileOperationContext"/> that is used
		/// for listing available files from a remote location (using the instance of the connectivity adapters external or <b>eu</b> dataset)
		/// </summary>
		/// <param name="dataset">The <see cref="IDataset"/> in use by the data exchange</param>		
		/// <param name="basePath">The native base path of the remote location</param>
		/// <returns>An <see cref="IFileOperationContext"/> instance or <see langword="null"/> is the connectivity adapter 
		/// does not support file operations</returns>
		protected override Task<IFileOperationContext> OnCreateFileOperation(IDataset dataset, string basePath)
		{
			// Returning null tells the engine that file listing is not supported by this adapter.
			return Task.FromResult<IFileOperationContext>(null);
		}

		/// <summary>
		/// When overridden, this method creates and returns an instance of an <see cref="IDataSyncUploadContext"/> that when invoked,
		/// will upload any changes to the instance of the connectivity adapters external or <b>eu</b> dataset
		/// </summary>
		/// <param name="context">The <see cref="DataContext"/> representing the context of the parent data exchange</param>
		/// <returns>An <see cref="IDataSyncUploadContext"/> instance or <see langword="null"/> is the connectivity adapter 
		/// does not support uploading</returns>
		protected override async Task<IDataSyncUploadContext> OnCreateUpload(DataContext context)
		{
			var services = GetServices();
			var syncContext = new SharePointUploadContext(this, context, services);
			// Awaited before returning, so the upload context already has its client and schema
			// manager when the engine starts using it.
			await syncContext.Initialise(services);

			return syncContext;
		}

		/// <summary>
		/// When overridden, this method resets the instance of the connectivity adapters external or <b>eu</b> dataset
		/// </summary>
		/// <param name="context">The <see cref="DataContext"/> representing the context of the parent data exchange</param>
		/// <param name="resetType">The kind of reset to perform</param>
		/// <returns>A <see cref="Task"/> instance that represents the asynchronous operation</returns>
		protected override async Task OnReset(DataContext context, ResetType resetType)
		{
			var services = GetServices();
			var syncContext = new SharePointResetContext(this, context, services);
			// The reset context must be initialised before Reset runs, because Reset works through
			// the client and schema manager that Initialise creates.
			await syncContext.Initialise(services);

			await syncContext.Reset(resetType);
		}
		
		/// <summary>
		/// Gets a service of type <typeparamref name="TService" /> from the current service provider
		/// </summary>
		/// <typeparam name="TService">The type of interface or class whose registered instance is to be returned</typeparam>
		/// <returns>An instance of <typeparamref name="TService" /> or <see langword="null" /></returns>
		protected override TService OnGetService<TService>()
		{
			// IsAssignableFrom is true when TService is IApprovalsStatusServiceProvider or a type
			// it derives from. For example, GetService<IApprovalsStatusServiceProvider>() returns
			// this adapter, while any other type is resolved by the base class.
			if (typeof(TService).IsAssignableFrom(typeof(IApprovalsStatusServiceProvider)))
			{
				return this as TService;
			}
			return base.OnGetService<TService>();
		}
		#endregion

		#region Utility
		private IServiceProvider GetServices()
		{
			// A new provider is created on every call. Each one builds its own clients, caches and
			// schema service, and falls back to the adapter for services it does not register.
			return new SharePointServiceProvider(this);
		}
		#endregion
	}
}
