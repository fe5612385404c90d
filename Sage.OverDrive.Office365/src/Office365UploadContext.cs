/*
 * Splits each batch of upload results between the contained adapters. Query results whose schema
 * name is in ExcelResources, and all non-query results, go through the base upload, while the rest
 * go only to the SharePoint context. Each schema routed away from Excel is recorded as a workbook
 * file name, and on completion those workbooks are deleted from the group drive. Deleted names are
 * persisted in DeletedWorkbookState, so a workbook is deleted at most once per dataset across
 * uploads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Utility;
using Sage.Data.Exchange;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Helpers;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.MultiAdapter;

namespace Sage.OverDrive.Office365
{
    internal class Office365UploadContext : MultiUploadContext
    {
        /// <summary>
        /// Schema names are matched with the default case-sensitive string comparer.
        /// </summary>
        private static HashSet<string> ExcelResources { get; } = new HashSet<string>
        {
            "account",
            "accountGroup",
            "actual",
            "chartOfAccounts",
            "company",
            "period",
            "transaction",
            "communication",
            "setting"
        };

        /// <summary>
        /// Collects workbook names over every OnUploadResults call of this upload, and the set
        /// drops repeated names.
        /// </summary>
        private HashSet<string> ExcelResourcesToRemove { get; } = new HashSet<string>();

        public Office365UploadContext(MultiConnectivityAdapter adapter, DataContext context) : base(adapter, context)
        {
        }

        protected override async Task OnUploadResults(IEnumerable<IResult> results)
        {
            // Both queries are lazy, so IsCommonResult runs again whenever they are enumerated,
            // including inside Except. Its repeated additions to ExcelResourcesToRemove do nothing
            // because that set ignores duplicates.
            var commonResults = results.Where(r => IsCommonResult(r));
            var sharePointOnlyResults = results.Except(commonResults);

            // Common results are uploaded into both adapters
            await base.OnUploadResults(commonResults);

            // Non common results are only sent to the sharePoint adapter
            await AdapterContexts[ConnectivityAdapter.SharePointAdapterIndex].UploadResults(sharePointOnlyResults);
        }

        protected override async Task OnComplete()
        {
            await base.OnComplete();
            // Check for excel workbooks to delete
            await DeleteUnusedExcelWorkbooks();
        }

        // Only upload those resources that we use with Excel adapter
        private bool IsCommonResult(IResult result)
        {
            // For example, a query result for a schema named "budget" is not common: with a
            // SecurityCategory suffix "A" it records "budgetA.xlsx", and with no SecurityCategory
            // it records "budget.xlsx".
            if (result is IDataQueryResult resultQuery)
            {
                var schema = resultQuery.Schema;
                if (ExcelResources.Contains(schema.Name))
                {
                    return true;
                }

                // Store that we need to remove this schema
                ExcelResourcesToRemove.Add($"{schema.Name}{schema.SecurityCategory?.Suffix}.xlsx");
                return false;
            }
            else
            {
                return true;
            }
        }

        // Delete currently unused workbooks, only delete items once
        private async Task DeleteUnusedExcelWorkbooks()
        {
            if (!ExcelResourcesToRemove.Any())
            {
                return;
            }

            var store = Adapter.GetService<IObjectStore>();
            var state = DeletedWorkbookState.Get(store, Context);
            // Names already recorded in the state are skipped, so a workbook is not deleted again
            // on a later upload.
            var itemsToDelete = ExcelResourcesToRemove.Except(state.DeletedWorkbooks);

            if (itemsToDelete.Any())
            {
                // The state is saved only after every deletion has completed. If one deletion
                // throws, none of this batch is recorded and all of them are tried again next
                // time.
                await DeleteWorkbookFiles(itemsToDelete);
                state.DeletedWorkbooks.AddRange(itemsToDelete);
                state.Save(store, Context);
            }
        }

        private async Task DeleteWorkbookFiles(IEnumerable<string> itemsToDelete)
        {
            var graphContext = Context.ConnectivityContext.GetOffice365Context().GraphContext;
            // Reauthenticating first means the bearer token read below is the refreshed one.
            await graphContext.Reauthenticate();

            var client = Services.GetService<IOneDriveClientFactory>()
                .Create(GraphConfig.GraphApiUri, GraphConfig.GraphApiVersion, graphContext.GraphBearerToken);

            IDriveIdentifier drive = new GroupDriveIdentifier(GroupHelper.GetRawGroupId(graphContext.GroupId));

            // Workbooks are stored in a directory sageData
            foreach (string itemToDelete in itemsToDelete)
            {
                // Deletions run one at a time, and the first failure stops the rest.
                await DeleteWorkbook(client, graphContext.GraphBearerToken, drive, itemToDelete);
            }
        }

        private async Task DeleteWorkbook(IOneDriveClient oneDriveClient, SecureString bearerToken, IDriveIdentifier drive,
            string itemToDelete)
        {
            var itemIdentifier = new ItemIdentifier("sageData", itemToDelete);

            await oneDriveClient.DeleteItemAsync(bearerToken, drive, itemIdentifier);
        }
    }
}
