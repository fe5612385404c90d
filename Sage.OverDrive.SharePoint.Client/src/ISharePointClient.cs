using System.Collections.Generic;
using System.Threading.Tasks;
using Sage.OverDrive.SharePoint.Common;
using List = Sage.OverDrive.SharePoint.Common.List;

namespace Sage.OverDrive.SharePoint.Client
{
    /// <summary>
    /// SharePoint wrapper API.
    /// </summary>
    public interface ISharePointClient
    {
        string HostName { get; }
        string HostUrl { get; }
        string SiteName { get; }
        string UserAgent { get; set; }

        /// <summary>
        /// Creates the specified list if it is not present.
        /// </summary>
        Task<UpsertListResult> EnsureListPresent(MicrosoftApiToken microsoftApiToken, List list);

        /// <summary>
        /// Gets all SharePoint SPLists in the provided SPSite.
        /// 
        /// Note that to have client-service consistency, we use the 'Id' of the root "SPWeb"
        /// as the SPList.ListIdentifier field value.
        /// </summary>
        /// <returns>The resultant SPLists; not null.</returns>
        Task<IEnumerable<List>> GetLists(MicrosoftApiToken microsoftApiToken);

        /// <summary>
        /// Gets all data from a specific SharePoint list.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list">The list to retrieve all items from.</param>
        /// <param name="maxRows"></param>
        Task<IEnumerable<ListItem>> GetAllItems(MicrosoftApiToken microsoftApiToken, List list, int maxRows = 5000);

        /// <summary>
        /// Deletes the supplied lists by their SharePoint Internal name.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="lists">Lists to be deleted.</param>
        Task DeleteLists(MicrosoftApiToken microsoftApiToken, IEnumerable<List> lists);

        /// <summary>
        /// Deletes all items in the specified SharePoint list.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list">The list for which all items should be deleted.</param>
        Task DeleteAllItems(MicrosoftApiToken microsoftApiToken, List list);

        /// <summary>
        /// Deletes the supplied named items from the provided SharePoint list.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list">The list for which all items should be deleted.</param>
        /// <param name="idsToDelete">The IDs of the items to be deleted, where the ID is a value in the 
        /// SharePoint PrimaryKey field.</param>
        Task Delete(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToDelete);

        /// <summary>
        /// Deletes all items in a list except those provided.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        /// <param name="idsToKeep"></param>
        Task DeleteExcept(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToKeep);

        /// <summary>
        /// Adds the supplied items to SharePoint.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list">The list to add these items to.</param>
        /// <param name="items">The items to add.</param>
        Task AddItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> items);

        /// <summary>
        /// Update the collection of items (by ID).
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list">The list to change items in.</param>
        /// <param name="itemsToUpdate">Items to update.</param>
        Task UpdateItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpdate);

        /// <summary>
        /// Upserts the supplied items. Items that exist are overwritten, items that don't exist 
        /// are added.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list">The list to upsert items into.</param>
        /// <param name="itemsToUpsert">The items to update/add.</param>
        Task UpsertItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpsert);

        /// <summary>
        /// Grants list permissions to the supplied groups.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        /// <param name="securityGroupNames">The security group names.</param>
        /// <returns></returns>
        Task GrantPermissions(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> securityGroupNames);

        /// <summary>
        /// Breaks, then clears permissions on the item's parent list.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        Task BreakAndClearPermissions(MicrosoftApiToken microsoftApiToken, List list);
    }
}
