/*
 * Plugs Excel workbooks in an Office 365 group's drive into the connectivity framework. The
 * factory overrides hand out an upload context, a file context and a group context, and return no
 * context for download. Those contexts call back into the internal helpers here to build Graph
 * drive and Excel clients, and into GetToken and GetGroupId to sign in for a dataset. A dataset
 * reset removes the Excel files from the Sage folder of the group drive. The group manager is
 * created lazily on the first group lookup and then reused by this adapter instance.
 */
using System.Drawing;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Helpers;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;

namespace Sage.Data.Exchange.GraphExcelAPI
{
    /// <summary>
    /// The Excel part of the Office 365 adapter: the workbooks, files and mail of the dataset's group
    /// </summary>
    [ConnectivityAdapter]
    public class ExcelConnectivityAdapter : ConnectivityAdapter
    {
        public const string AdapterId = "Sage.OverDrive.Excel";

        private GroupManager _groupManager;

        protected override string OnGetId()
        {
            return AdapterId;
        }

        protected override string OnGetName()
        {
            return "Excel";
        }

        protected override string OnGetDescription()
        {
            return "Keeps the dataset's resources as Excel workbooks in the files of its Office 365 group.";
        }

        protected override Image OnGetLogo()
        {
            return null;
        }

        protected override Task<IDataSyncDownloadContext> OnCreateDownload(DataContext context)
        {
            // verbs are downloaded from SharePoint only
            return Task.FromResult<IDataSyncDownloadContext>(null);
        }

        protected override Task<IDataSyncUploadContext> OnCreateUpload(DataContext context)
        {
            return Task.FromResult<IDataSyncUploadContext>(new ExcelUploadContext(context));
        }

        protected override Task<IFileOperationContext> OnCreateFileOperation(IDataset dataset, string basePath)
        {
            return Task.FromResult<IFileOperationContext>(new ExcelFileOperationContext(this, dataset, basePath));
        }

        protected override Task<IConnectivityManagementContext> OnCreateConnectivityManagement(DataContext context)
        {
            // Management and mail both get an ExcelGroupContext, built anew for each request
            // around the dataset; for management the dataset comes from the data context.
            return Task.FromResult<IConnectivityManagementContext>(new ExcelGroupContext(this, context.Dataset));
        }

        protected override Task<IEmailNotificationContext> OnCreateEmailNotificationContext(IDataset dataset)
        {
            return Task.FromResult<IEmailNotificationContext>(new ExcelGroupContext(this, dataset));
        }

        /// <summary>
        /// A dataset reset deletes the workbooks; the next (push) upload writes them anew
        /// </summary>
        protected override async Task OnReset(DataContext context, ResetType resetType)
        {
            // Only a whole-dataset reset touches the drive; any other reset type returns before
            // any sign-in.
            if (resetType != ResetType.Dataset)
            {
                return;
            }

            var graphContext = context.ConnectivityContext.GetOffice365Context().GraphContext;
            // Reauthenticate runs before the bearer token is read, so the drive client below is
            // built with the token as it stands after this step.
            await graphContext.Reauthenticate();
            var client = CreateDriveClient(graphContext.GraphBearerToken);
            var drive = new GroupDriveIdentifier(graphContext.GroupId);

            // A null listing is treated as empty, so nothing is deleted.
            var items = await client.GetChildrenAsync(null, drive, OverDriveSchema.sageFolder) ?? Enumerable.Empty<DriveItem>();
            // Only files, not folders, are removed, and only those whose name ends with the Excel
            // extension (a case-sensitive, culture-sensitive EndsWith); deletes run one at a time,
            // so an exception stops the loop with later files still present.
            foreach (var item in items.Where(i => i.File != null && i.Name.EndsWith(OverDriveSchema.excelExtension)))
            {
                await client.DeleteItemAsync(null, drive, new ItemIdentifier(OverDriveSchema.sageFolder, item.Name));
            }
        }

        internal static IOneDriveClient CreateDriveClient(SecureString bearerToken)
        {
            return new OneDriveClientFactory(null).Create(GraphConfig.GraphApiUri, GraphConfig.GraphApiVersion, bearerToken);
        }

        internal static IGraphExcelClient CreateExcelClient()
        {
            // Each call builds a new client around a request object with a retry strategy.
            return new GraphExcelClient(new GraphRequest(new GraphRetryStrategy()), false, "me");
        }

        internal Task<SecureString> GetToken(IDataset dataset)
        {
            return OfficeConfigHelper.GetToken(GetService<IObjectStore>(), dataset);
        }

        /// <summary>
        /// The dataset's group, found or created as for a sync
        /// </summary>
        internal async Task<string> GetGroupId(SecureString bearerToken, IDataset dataset)
        {
            // The group manager is built on first use and kept for later calls; its group id is
            // reduced to the raw id before callers use it as a drive identifier.
            _groupManager = _groupManager ?? new GroupManager(this, CreateExcelClient());
            return GroupHelper.GetRawGroupId(await _groupManager.GetInitializedGroupId(bearerToken, dataset));
        }
    }
}
