/*
 * Presents the Excel and SharePoint adapters as one adapter and supplies the services,
 * connectivity contexts, upload contexts and approval-status services they share. Service requests
 * go first to an inner Office365ServiceProvider that wraps the outer provider, and then to the
 * base adapter. CommonServices is built once and reused, while each connectivity or upload context
 * gets a fresh inner provider. Configuration is kept in the object store obtained from GetService.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Utility;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Context.CDI;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.Model.Queries;
using Sage.Data.Exchange.Providers.HandlebarsDotNetTemplateProvider.Helpers;
using Sage.OverDrive.MultiAdapter;
using Sage.OverDrive.Office365.Common;
using Sage.OverDrive.Office365.Helpers;
using SecurityCategory = Sage.Data.Exchange.Context.CDI.SecurityCategory;
using DataQuery = Sage.Data.Exchange.Model.Queries.DataQuery;

namespace Sage.OverDrive.Office365
{
    [ConnectivityAdapter]
    public class ConnectivityAdapter : MultiConnectivityAdapter, IConnectivityContextProvider,
        IApprovalsStatusServiceProvider
    {
        /// <summary>
        /// Holds one approval-status service per dataset identifier, created on first request and
        /// kept for the adapter's lifetime.
        /// </summary>
        private Dictionary<string, ApprovalsStatusService> _approvalStatus =
            new Dictionary<string, ApprovalsStatusService>();

        private const string ThisAdapterId = "Sage.Data.Exchange.GraphExcelAPI";

        private const string ExcelAdapter = "Sage.OverDrive.Excel";

        internal const int ExcelAdapterIndex = 0;

        private const string SharePointAdapter = "Sage.OverDrive.SharePoint";

        /// <summary>
        /// These indexes are the positions of ExcelAdapter and SharePointAdapter in the array from
        /// OnGetContainedAdapterIds, and Office365UploadContext uses SharePointAdapterIndex to pick
        /// its SharePoint context, so reordering that array means changing these values.
        /// </summary>
        internal const int SharePointAdapterIndex = 1;

        // We need an inner service provider but have to initialise it on demand because we're not given a reference to
        // the outer service provider at construction time
        private IServiceProvider _commonServices;

        protected IServiceProvider CommonServices
        {
            get
            {
                // Built from the base _serviceProvider on first access and then cached, so later
                // calls share one set of Graph clients.
                if (_commonServices == null)
                {
                    _commonServices = new Office365ServiceProvider(_serviceProvider);
                }

                return _commonServices;
            }
        }

        public void SetConfig(Config config)
        {
            OfficeConfigHelper.SaveConfig(GetService<IObjectStore>(), config);
        }

        public Config GetConfig()
        {
            return OfficeConfigHelper.LoadConfig(GetService<IObjectStore>());
        }

        public async Task<IConnectivityContext> GetConnectivityContext(DataContext context, bool isResetting = false)
        {
            var connectivityContext = new Office365ConnectivityContext(context);
            // The inner provider wraps the DataContext's own service provider rather than the
            // adapter's, so its Graph clients are separate from CommonServices.
            await connectivityContext.Initialise(GetServices(context.ServiceProvider), isResetting);
            return connectivityContext;
        }

        public IApprovalsStatusService GetApprovalsStatusService(IConnectivityContext context, IDataset dataset)
        {
            // A later call for the same dataset returns the cached service even if a different
            // context is passed, so the GraphContext from the first call stays in use.
            if (!_approvalStatus.TryGetValue(dataset.Identifier, out var approvalsStatusService))
            {
                approvalsStatusService = new ApprovalsStatusService(((Office365ConnectivityContext) context).GraphContext, dataset);

                _approvalStatus.Add(dataset.Identifier, approvalsStatusService);
            }

            return approvalsStatusService;
        }

        protected override string[] OnGetContainedAdapterIds()
        {
            return new[] {ExcelAdapter, SharePointAdapter};
        }

        protected override string OnGetDescription()
        {
            return Properties.Resources.AdapterDescription;
        }

        protected override string OnGetId()
        {
            return ThisAdapterId;
        }

        protected override string OnGetName()
        {
            return Properties.Resources.AdapterName;
        }

        protected override Image OnGetLogo()
        {
            return Properties.Resources.ico_connectivity_adapter_48x48;
        }

        protected override T OnGetService<T>()
        {
            // This is true when T is IApprovalsStatusServiceProvider or a type it can be assigned
            // to, such as object, and such requests return this adapter.
            if (typeof(T).IsAssignableFrom(typeof(IApprovalsStatusServiceProvider)))
            {
                return this as T;
            }
            else
            {
                var service = CommonServices.GetService<T>();

                // The base adapter is asked only when the inner provider, including its own
                // fallback, returns null.
                return service ?? base.OnGetService<T>();
            }
        }

        /// <summary>
        /// Unlike GetConnectivityContext, the upload context's inner provider wraps the adapter's
        /// _serviceProvider, not the context's.
        /// </summary>
        protected override async Task<IDataSyncUploadContext> OnCreateUpload(DataContext context)
        {
            // Use the combination of the context from Farm and the inner context to create a combined upload context
            var uploadContext = new Office365UploadContext(this, context);
            // Make sure our group is created, do not do it later when data comes upstream, because it will fail too many attempts
            await uploadContext.Initialise(GetServices(_serviceProvider));
            return uploadContext;
        }

        protected override IEnumerable<int> GetVerbEnabledAdapterIds()
        {
            // Only the SharePoint adapter at index 1 is reported as verb-enabled; Excel at index 0
            // is not.
            yield return SharePointAdapterIndex;
        }

        // We need to create and initialise our inner services collection
        private IServiceProvider GetServices(IServiceProvider otherServices)
        {
            return new Office365ServiceProvider(otherServices);
        }
    }
}
