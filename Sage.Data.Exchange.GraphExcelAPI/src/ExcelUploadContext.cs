/*
 * Writes query results into Excel workbooks in the Sage folder of the group drive, one workbook
 * per resource, named from its schema name and security category. Each UploadResults call
 * reauthenticates, then for every data query result fetches the workbook, lets WorkbookWriter
 * merge the result into it and uploads it again. In push mode the first result for a workbook
 * starts from nothing, tracked in _replaced across calls on the same instance; otherwise a result
 * is written only where the sync state allows workbook contents.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sage.Data.Exchange.GraphExcelAPI.Common;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;

namespace Sage.Data.Exchange.GraphExcelAPI
{
    /// <summary>
    /// Writes each data result into its resource's workbook in the group drive's sageData folder
    /// </summary>
    internal class ExcelUploadContext : IDataSyncUploadContext
    {
        private readonly DataContext _context;
        /// <summary>
        /// Paths of workbooks already started afresh by this context; kept across UploadResults
        /// calls, so a later call in push mode adds to what an earlier one wrote.
        /// </summary>
        private readonly HashSet<string> _replaced = new HashSet<string>();

        public ExcelUploadContext(DataContext context)
        {
            _context = context;
        }

        public async Task UploadResults(IEnumerable<IResult> results)
        {
            var office365Context = _context.ConnectivityContext.GetOffice365Context();
            var graphContext = office365Context.GraphContext;
            await graphContext.Reauthenticate();
            var client = ExcelConnectivityAdapter.CreateDriveClient(graphContext.GraphBearerToken);
            var drive = new GroupDriveIdentifier(graphContext.GroupId);
            var push = _context.PushMode == DataSyncPushMode.Push;

            // Results of other kinds are skipped and never marked complete.
            foreach (var result in results.OfType<IDataQueryResult>())
            {
                if (!push && !office365Context.SyncState.CanUploadContents(result.Schema, SyncResourceKinds.Workbook))
                {
                    continue;
                }

                var item = new ItemIdentifier(OverDriveSchema.sageFolder, WorkbookHelper.GetFilename(result.Schema.Name, result.Schema.SecurityCategory));
                // a push replaces the workbook once per upload (several queries may fill one resource); otherwise the changes go into the one there is
                var workbook = push && _replaced.Add(item.Path) ? null : await client.GetContentAsync(null, drive, item);
                // Example: two push results for one resource; for the first, Add returns true and
                // null is written over, for the second the path is already there and the workbook
                // the first uploaded is downloaded and extended.
                await client.UploadAsync(null, drive, item, WorkbookWriter.Write(workbook, result));
                // Marked complete only after its upload returns; a failed upload throws before
                // this.
                result.OnUploadComplete();
            }
        }

        public Task Complete()
        {
            // Nothing is left to finish, since each result is uploaded as it is processed.
            return Task.FromResult(false);
        }
    }
}
