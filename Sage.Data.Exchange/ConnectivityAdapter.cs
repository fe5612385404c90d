/*
 * Defines the base class for connectivity adapters and the attribute the core engine looks for to
 * discover them. Each public member forwards to a protected hook, so a subclass implements the
 * abstract hooks (id, name, description, logo, download, upload, file, management contexts and
 * reset) and overrides the virtual ones only where it needs to. Initialise must run before the
 * adapter resolves any services; Uninitialise and DisposeAsync are the matching teardown steps.
 * Service lookups go through the provider stored by Initialise unless a subclass overrides
 * OnGetService.
 */
namespace Sage.Data.Exchange
{
    using System;
    using System.Threading.Tasks;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    /// <summary>
    /// Marks a connectivity adapter class for discovery by the engine
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConnectivityAdapterAttribute : Attribute
    {
    }

    /// <summary>
    /// Base of the connectivity adapters: each public member calls its protected hook
    /// </summary>
    public abstract class ConnectivityAdapter : IConnectivityAdapter, IServiceProvider, IDisposableAsync
    {
        /// <summary>
        /// The engine's services, set by <see cref="Initialise"/>
        /// </summary>
        protected IServiceProvider _serviceProvider;

        /// <summary>
        /// Read through the hook on each access; the core engine compares it case-insensitively
        /// with the requested adapter id.
        /// </summary>
        public string Id => OnGetId();

        /// <summary>
        /// Hands the adapter its services, then runs its initialisation
        /// </summary>
        public async Task Initialise(IServiceProvider serviceProvider)
        {
            // Stored before the hooks run, so OnInitialise and OnInitialiseAsync can already
            // resolve services.
            _serviceProvider = serviceProvider;
            OnInitialise();
            // The synchronous hook always runs before the asynchronous one.
            await OnInitialiseAsync();
        }

        public void Uninitialise()
        {
            OnUninitialise();
        }

        public Task DisposeAsync()
        {
            return OnDisposeAsync();
        }

        public TService GetService<TService>() where TService : class
        {
            return OnGetService<TService>();
        }

        public Task<IDataSyncDownloadContext> CreateDownload(DataContext context)
        {
            return OnCreateDownload(context);
        }

        public Task<IDataSyncUploadContext> CreateUpload(DataContext context)
        {
            return OnCreateUpload(context);
        }

        public Task<IFileOperationContext> CreateFileOperation(IDataset dataset, string basePath)
        {
            return OnCreateFileOperation(dataset, basePath);
        }

        public Task<IConnectivityManagementContext> CreateConnectivityManagement(DataContext context)
        {
            return OnCreateConnectivityManagement(context);
        }

        public Task<IEmailNotificationContext> CreateEmailNotificationContext(IDataset dataset)
        {
            return OnCreateEmailNotificationContext(dataset);
        }

        public Task Reset(DataContext context, ResetType resetType)
        {
            return OnReset(context, resetType);
        }

        protected abstract string OnGetId();

        protected abstract string OnGetName();

        protected abstract string OnGetDescription();

        protected abstract System.Drawing.Image OnGetLogo();

        protected virtual void OnInitialise()
        {
        }

        protected virtual void OnUninitialise()
        {
        }

        protected virtual Task OnInitialiseAsync()
        {
            // An already completed task, so an adapter without asynchronous setup or teardown can
            // be awaited at no cost.
            return Task.FromResult(false);
        }

        protected virtual Task OnDisposeAsync()
        {
            return Task.FromResult(false);
        }

        protected abstract Task<IDataSyncDownloadContext> OnCreateDownload(DataContext context);

        protected abstract Task<IDataSyncUploadContext> OnCreateUpload(DataContext context);

        protected abstract Task<IFileOperationContext> OnCreateFileOperation(IDataset dataset, string basePath);

        protected abstract Task<IConnectivityManagementContext> OnCreateConnectivityManagement(DataContext context);

        protected virtual Task<IEmailNotificationContext> OnCreateEmailNotificationContext(IDataset dataset)
        {
            // Null means the adapter has no e-mail support; the backup engine then sends no
            // notification.
            return Task.FromResult<IEmailNotificationContext>(null);
        }

        protected abstract Task OnReset(DataContext context, ResetType resetType);

        protected virtual TService OnGetService<TService>() where TService : class
        {
            // Gives null until Initialise has supplied a provider.
            return _serviceProvider?.GetService<TService>();
        }
    }
}
