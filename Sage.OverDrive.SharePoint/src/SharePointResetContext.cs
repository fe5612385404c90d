/*
 * Clears everything kept for a dataset when the engine asks for a Dataset reset; other reset types
 * return at once. Reset first removes cached objects and ids for one data context per default
 * security category. It then deletes every list whose title starts with sage.overdrive. Only after
 * both steps finish does it reset the Office 365 sync state, so a failure while deleting lists
 * leaves that state untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Sage.Data.Exchange;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Sage.OverDrive.SharePoint.Client;

namespace Sage.OverDrive.SharePoint {
  class SharePointResetContext : SharePointBaseContext {
    public SharePointResetContext(SharePointConnectivityAdapter adapter, DataContext context, IServiceProvider serviceProvider)
      : base(adapter, context, serviceProvider) {
    }

    public async Task Reset(ResetType resetType) {
      if (resetType != ResetType.Dataset) {
        return;
      }

      // Delete the cached deltas and object ids
      DeleteDeltasState();

      // Delete our uniquely named SharePoint lists starting with
      // the name sage.overdrive. which will cover the encoded
      // id, the inbox and the verb response lists
      await DeleteAllLists();

      // Nuke the inbox / verb response state as this state is no 
      // longer valid should they keep using this adapter.
      Office365Context.SyncState.Reset();
    }

    private void DeleteDeltasState() {
      // For all DataContexts used for the different contexts on this dataset.
      foreach (DataContext deltaContext in GetDataContexts()) {
        ServiceProvider.GetService<IObjectCache>().DeleteObjects(deltaContext);
        ServiceProvider.GetService<IIdCache>().RemoveAll(deltaContext);
      }
    }

    /// <summary>
    /// Builds one context per default security category in Normal push mode, instead of using
    /// Context. This way, cache entries stored under each of those contexts are removed, not only
    /// those of the current context.
    /// </summary>
    private IEnumerable<DataContext> GetDataContexts() {
      IEnumerable<SecurityCategory> categories = SecurityCategory.GetDefaultCategories();
      foreach (SecurityCategory category in categories) {
        yield return new DataContext(
          this.ServiceProvider,
          this.Adapter,
          this.Context.Dataset,
          null,
          DataSyncPushMode.Normal,
          category);
      }
    }

    private async Task DeleteAllLists() {
      MicrosoftApiToken microsoftApiToken = await MicrosoftApiToken.GetToken();

      IEnumerable<List> lists = await SharePointClient.GetLists(microsoftApiToken);

      var uniqueLists = from l in lists
                        where l.Title.StartsWith(ListSchema.ListNamePrefix)
                        select l;

      // When no list matches, DeleteLists is never called with an empty set.
      if (!uniqueLists.Any()) {
        return;
      }

      await SharePointClient.DeleteLists(microsoftApiToken, uniqueLists);
    }
  }
}
