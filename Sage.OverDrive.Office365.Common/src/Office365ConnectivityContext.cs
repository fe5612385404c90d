/*
 * Connectivity context for one sync run. Initialise takes the registered Graph context or builds
 * one, copies the stored push mode into the data context, and creates and initialises a
 * "universal" sync state. Callers record changed resource names in ChangedResources; Complete
 * notifies the job hub with those plus the standard verb and approvals resources and then saves
 * the sync state, while Dispose only saves it. An extension method recovers this concrete type
 * from the general interface.
 */
using System.Collections.Generic;

namespace Sage.OverDrive.Office365
{
    using Sage.Data.Exchange.Model;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    public class Office365ConnectivityContext : IConnectivityContext
    {
        /// <summary>
        /// Duplicates collapse here and again in the union with StandardResources.
        /// </summary>
        public HashSet<string> ChangedResources { get; } = new HashSet<string>();
        
        public Office365ConnectivityContext(Data.Exchange.DataContext dataContext)
        {
            DataContext = dataContext;
        }

        public Data.Exchange.DataContext DataContext { get; private set; }
        public DataSyncState SyncState { get; private set; }
        public IGraphContextProvider GraphContext { get; set; }

        /// <summary>
        /// Needs Initialise to have set SyncState. Notification comes first; if it throws, the save
        /// here is skipped, though Dispose will still save.
        /// </summary>
        public async Task Complete()
        {
            await NotifyJobHub();
            SyncState.Save();
        }

        /// <summary>
        /// The null check lets a context that was never initialised be disposed.
        /// </summary>
        public void Dispose()
        {
            SyncState?.Save();
        }

        public async Task Initialise(IServiceProvider serviceProvider, bool isResetting)
        {
            // A Graph context already registered with the service provider is used as it is; only
            // one built here is initialised here.
            GraphContext = serviceProvider.GetService<IGraphContextProvider>();
            if (GraphContext == null)
            {
                GraphContext = new GraphContextProvider(DataContext);
                await GraphContext.Initialise(serviceProvider);
            }
            // The push mode comes from the shared object store, keyed by this context's adapter
            // and dataset.
            DataContext.PushMode = GetPushMode(DataContext.ConnectivityAdapter, DataContext.Dataset);
            SyncState = new DataSyncState(GraphContext, "universal");
            await SyncState.Initialise(serviceProvider, isResetting);
        }

        private async Task NotifyJobHub()
        {
            var jobHubHelper = new JobHubHelper(DataContext.ServiceProvider, GraphContext);
            jobHubHelper.ResourceTypes = ChangedResources.Union(StandardResources);
            jobHubHelper.SyncState = SyncState;
            await jobHubHelper.Notify();
        }

        /// <summary>
        /// Writes the push mode for the given adapter and dataset into the shared store through a
        /// separate data context; this context's own DataContext.PushMode is not changed.
        /// </summary>
        public void SetPushMode(IConnectivityAdapter connectivityAdapter, IDataset dataset, DataSyncPushMode pushMode)
        {
            var sharedStore = DataContext.ServiceProvider.GetService<IObjectStore>();
            var sharedDataContext = new Data.Exchange.DataContext(DataContext.ServiceProvider, connectivityAdapter, dataset);
            
            var dataSyncState = Data.Exchange.Engine.DataSyncState.GetValue(sharedStore, sharedDataContext);
            dataSyncState.PushMode = pushMode;
            dataSyncState.SetValue(sharedStore, sharedDataContext);
        }

        private DataSyncPushMode GetPushMode(IConnectivityAdapter connectivityAdapter, IDataset dataset)
        {
            var sharedStore = DataContext.ServiceProvider.GetService<IObjectStore>();
            var sharedDataContext = new Data.Exchange.DataContext(DataContext.ServiceProvider, connectivityAdapter, dataset);

            return Data.Exchange.Engine.DataSyncState.GetValue(sharedStore, sharedDataContext).PushMode;
        }

        /// <summary>
        /// Always sent with the job hub notification, whether or not anything was recorded as
        /// changed.
        /// </summary>
        private static readonly string[] StandardResources = new[]
        {
            OverDriveSchema.verb,
            OverDriveSchema.approvalsEmail
        };
    }

    public static class ConnectivityContextExtensions
    {
        /// <summary>
        /// Throws for any other context type, and for null, since the type test fails on null.
        /// </summary>
        public static Office365ConnectivityContext GetOffice365Context(this IConnectivityContext connectiviyContext)
        {
            var context = connectiviyContext as Office365ConnectivityContext;
            if (connectiviyContext is Office365ConnectivityContext) return context;
            throw new Exception("Context is not Office 365 context");
        }
    }
}
