using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sage.Core.Common;
using Sage.OverDrive.SharePoint.Common;
using List = Sage.OverDrive.SharePoint.Common.List;
using ListCollection = Microsoft.SharePoint.Client.ListCollection;
using ListItemCollection = Microsoft.SharePoint.Client.ListItemCollection;
using RoleAssignmentCollection = Microsoft.SharePoint.Client.RoleAssignmentCollection;
using ExceptionHandlingScope = Microsoft.SharePoint.Client.ExceptionHandlingScope;
using CamlQuery = Microsoft.SharePoint.Client.CamlQuery;
using Microsoft.SharePoint.Client;
using ListItem = Sage.OverDrive.SharePoint.Common.ListItem;
using RoleType = Microsoft.SharePoint.Client.RoleType;

namespace Sage.OverDrive.SharePoint.Client.Csom
{
    public class CsomSharePointClient
    {
        public string HostUrl => string.Format(HostUrlFormat, HostName);

        public string HostName { get; private set; }

        public string SiteName { get; private set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// Url format for the root SharePoint site.
        /// </summary>
        public const string HostUrlFormat = "https://{0}";

        /// <summary>
        /// Max rows to request from SharePoint per request/query.
        /// </summary>
        public const int SharePointQueryRowLimit = 5000;

        /// <summary>
        /// Page size for processes that support paging.
        /// </summary>
        private const int DefaultPageSize = 300;

        /// <summary>
        /// ID caching. The SPService needs to use a fixed ID systems to be flexible/generic with the data providers.
        /// SharePoint generates its own IDs, so we must predict/control those IDs based on the load values.
            // Since most of the ID load/caching cost is the network, keeping the data in memory means
            // repeated operations are fast. However, the cache will go stale if the data changes externally.
            //
            // Note: The SharePoint CSOM ID configuration only works up to (int).
        /// </summary>
        private string _currentIdMapListTitle;
        private Dictionary<string, int> _currentIdMap;

        /// <summary>
        /// Root constructor.
        /// </summary>
        /// <param name="hostName">The SharePoint host name - "mytenant.sharepoint.com".</param>
        /// <param name="siteName">The SharePoint site name where the libraries live - "my-sp-site".</param>
        public CsomSharePointClient(string hostName, string siteName)
        {
            HostName = hostName;
            SiteName = siteName;
        }

        private string _sharePointToken;

        /// <summary>
        /// Retrieves a list of all SharePoint Lists on the site, with all their meta-data.
        /// </summary>
        /// <param name="microsoftApiToken">Current authorization token.</param>
        /// <returns></returns>
        public Task<IEnumerable<List>> GetLists(MicrosoftApiToken microsoftApiToken)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            return DoWithContext(_sharePointToken, nameof(GetLists), context =>
            {
                ListCollection spLists = context.SPContext.Web.Lists;

                context.SPContext.Load(spLists);
                context.ExecuteWithRetry();

                // annoying bits to support a meh API:-(
                return Task.FromResult(Enumerate(spLists, list => list.ToModel()));
            });
        }

        #region List operations

        /// <inheritdoc />
        public Task<UpsertListResult> EnsureListPresent(MicrosoftApiToken microsoftApiToken, List list)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            return Task.FromResult(DoWithContext(_sharePointToken, $"{nameof(EnsureListPresent)}({list.Title})", context =>
            {
                ExceptionHandlingScope scope = new ExceptionHandlingScope(context.SPContext);

                // this is how to handle "if list doesn't exist, create list"
                Microsoft.SharePoint.Client.List curList = null;
                Web web = context.SPContext.Web;
                context.SPContext.Load(web);
                using (scope.StartScope())
                {
                    using (scope.StartTry())
                    {
                        curList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                        context.SPContext.Load(curList, l => l.Fields, l => l.Title);
                    }

                    using (scope.StartCatch())
                    {
                        context.SPContext.Web.Lists.Add(list.ToCreateInfo());
                    }
                }

                context.ExecuteWithRetry();

                var created = scope.HasException;

                var fieldsToCreate = created
                    ? list.Fields
                    : GetNewFields(list.Fields, curList.Fields);

                AddFields(_sharePointToken, list, fieldsToCreate);

                if (created)
                {
                    return UpsertListResult.Created;
                }

                return fieldsToCreate.Any() ? UpsertListResult.Modified : UpsertListResult.NoChanges;
            }));
        }

        #endregion


        #region Item operations

        /// <summary>
        /// Add the specified SPListItems to SharePoint. The SPService layer will pre-map the item IDs.
        /// </summary>
        /// <param name="microsoftApiToken">Token to use for this operation.</param>
        /// <param name="list">The list name to add these items to.</param>
        /// <param name="items">The items to add to SharePoint.</param>
        public Task AddItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> items)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            PageWithContext(
                _sharePointToken,
                $"{nameof(AddItems)}({list.Title})",
                items,
                (page, context) =>
                {
                    // JSOM lists - https://github.com/SharePoint/PnP-JS-Core/blob/master/docs/utilization-batching.md
                    // CSOM lists - https://docs.microsoft.com/en-us/previous-versions/office/developer/sharepoint-2010/ee535249(v%3Doffice.14)
                    var spList = context.SPContext.Web.Lists.GetByTitle(list.Title);

                    foreach (ListItem item in page)
                    {
                        var newSpItem = spList.AddItem(item.ToCreateInfo());
                        item.Populate(list, newSpItem);
                        newSpItem.Update();
                    }

                    context.ExecuteWithRetry();
                },
                DefaultPageSize);
            _currentIdMapListTitle = null;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Update the collection of items (by ID); note that all fields will be updated as the item
        /// is replaced entirely.
        /// </summary>
        /// <param name="microsoftApiToken">Token to use for this operation.</param>
        /// <param name="list">The list to change items in.</param>
        /// <param name="items">Items to update.</param>
        public Task UpdateItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> items)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            var itemIds = GetIdMap(_sharePointToken, list);
            PageWithContext(
                _sharePointToken,
                $"{nameof(UpdateItems)}({list.Title})",
                items,
                (page, context) =>
                {
                    var spList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                    foreach (ListItem item in page)
                    {
                        var existingItem = spList.GetItemById(itemIds[item.Values[list.PrimaryKeyFieldName].ToString()]);
                        item.Populate(list, existingItem);
                        existingItem.Update();
                    }

                    context.ExecuteWithRetry();
                },
                DefaultPageSize);
            return Task.FromResult(false);
        }

        /// <summary>
        /// Updates items if they exist, otherwise inserts them (with IDs).
        /// </summary>
        /// <param name="microsoftApiToken">Bearer token for this operation (short lived).</param>
        /// <param name="list">The list to upsert items into.</param>
        /// <param name="itemsToUpsert">The items to upsert.</param>
        public Task UpsertItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpsert)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            var itemIds = GetIdMap(_sharePointToken, list);
            PageWithContext(
                _sharePointToken,
                $"{nameof(UpdateItems)}({list.Title})",
                itemsToUpsert,
                (page, context) =>
                {
                    var spList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                    foreach (ListItem item in page)
                    {
                        var primaryKey = item.Values[list.PrimaryKeyFieldName].ToString();
                        if (itemIds.TryGetValue(primaryKey, out var id))
                        {
                            // upsert.update
                            var existingItem = spList.GetItemById(id);
                            item.Populate(list, existingItem);
                            existingItem.Update();
                        }
                        else
                        {
                            // upsert.add
                            var newSpItem = spList.AddItem(item.ToCreateInfo());
                            item.Populate(list, newSpItem);
                            newSpItem.Update();
                        }
                    }
                    context.ExecuteWithRetry();
                },
                DefaultPageSize);
            _currentIdMapListTitle = null;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Deletes all items not included in idsToKeep.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        /// <param name="idsToKeep"></param>
        public Task DeleteExcept(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToKeep)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            var itemIds = GetIdMap(_sharePointToken, list);

            // for next step, want to directly access the values it turns out
            var curIds = itemIds.Values;

            IEnumerable<int> idsToKeepInt = idsToKeep.Select(
                    id => itemIds.TryGetValue(id, out int intId) ? intId : -1)
                .Where(id => id >= 0);
            var idsToDelete = curIds.Except(idsToKeepInt);

            DeleteKnownItems(_sharePointToken, list, idsToDelete);
            return Task.FromResult(false);
        }

        #endregion

        #region Delete operations

        /// <summary>
        /// Delete the specified lists.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="lists"></param>
        public Task DeleteLists(MicrosoftApiToken microsoftApiToken, IEnumerable<List> lists)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            PageWithContext(
                _sharePointToken,
                $"{nameof(DeleteLists)}",
                lists,
                (page, context) =>
                {
                    foreach (var list in page)
                    {
                        context.SPContext.Web.Lists.GetByTitle(list.Title).DeleteObject();
                    }
                    context.ExecuteWithRetry();
                },
                pageSize: DefaultPageSize);
            _currentIdMapListTitle = null;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Deletes all items in the supplied list.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        public Task DeleteAllItems(MicrosoftApiToken microsoftApiToken, List list)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            bool doneLastPage;
            do
            {
                var allItems = GetAllSPItems(_sharePointToken, list);
                doneLastPage = !allItems.Any();
                if (!doneLastPage)
                {
                    DeleteKnownItems(_sharePointToken, list, allItems);
                }
            } while (!doneLastPage);
            return Task.FromResult(false);
        }

        /// <summary>
        /// Delete the supplied items.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        /// <param name="idsToDelete"></param>
        public Task Delete(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToDelete)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            var itemIds = GetIdMap(_sharePointToken, list);
            var spIdsToDelete = new List<int>();
            foreach (var idToDelete in idsToDelete)
            {
                if (itemIds.TryGetValue(idToDelete, out var id))
                {
                    spIdsToDelete.Add(id);
                }
            }

            DeleteKnownItems(_sharePointToken, list, spIdsToDelete);
            return Task.FromResult(false);
        }

        #endregion

        #region Permissions management

        /// <summary>
        /// Clears list permissions.
        /// </summary>
        /// <param name="microsoftApiToken"></param>
        /// <param name="list"></param>
        public Task BreakAndClearPermissions(MicrosoftApiToken microsoftApiToken, List list)
        {
            // https://github.com/OfficeDev/PnP-Sites-Core/blob/master/Core/OfficeDevPnP.Core/OfficeDevPnP.Core/Extensions/WebExtensions.cs
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            DoWithContext(_sharePointToken, nameof(BreakAndClearPermissions), context =>
            {
                var scope = new ExceptionHandlingScope(context.SPContext);
                using (scope.StartScope())
                {
                    using (scope.StartTry())
                    {
                        var spList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                        spList.BreakRoleInheritance(false, true);
                    }

                    using (scope.StartCatch())
                    {
                        // Ignore error
                    }
                }
                context.ExecuteWithRetry();

                if (scope.HasException)
                {
                    context.ThrowIfException(scope);
                }
            });
                
            RoleAssignmentCollection roleAssignments = DoWithContext(_sharePointToken, nameof(BreakAndClearPermissions), context =>
            {
                var spList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                context.SPContext.Load(spList, l => l.RoleAssignments);
                context.ExecuteWithRetry();

                return spList.RoleAssignments;
            });

            PageWithContext(
                _sharePointToken,
                nameof(BreakAndClearPermissions),
                roleAssignments,
                (page, context) =>
                {
                    foreach (var roleAssignment in page)
                    {
                        var scope = new ExceptionHandlingScope(context.SPContext);
                        using (scope.StartScope())
                        {
                            using (scope.StartTry())
                            {
                                context.SPContext.Web.Lists.GetByTitle(list.Title).RoleAssignments.GetByPrincipalId(roleAssignment.PrincipalId).DeleteObject();
                            }

                            using (scope.StartCatch())
                            {
                                // Ignore error - can happen that we want to delete assignment from child item that does not have unique assignments
                            }
                        }
                    }

                    context.ExecuteWithRetry();
                },
                DefaultPageSize);
            return Task.FromResult(false);
        }

        public Task GrantPermissions(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> securityGroupNames)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            DoWithContext(_sharePointToken, nameof(GrantPermissions), context =>
            {
                var spList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                RoleDefinition roleDefinition = context.SPContext.Web.RoleDefinitions.GetByType(RoleType.Administrator);

                var roleBindings = new RoleDefinitionBindingCollection(context.SPContext)
                {
                    roleDefinition 
                };

                foreach (string groupName in securityGroupNames)
                {
                    // Assumes groups are present.
                    // NB: ISG group names require replacing '@' here: group.Replace('@', '_')
                    Principal group = context.SPContext.Web.EnsureUser(groupName);
                    spList.RoleAssignments.Add(group, roleBindings);
                }

                context.ExecuteWithRetry();
            });

            return Task.FromResult(false);
        }
        #endregion


        #region Internals

        private Task<IEnumerable<ListItem>> GetAllItems(MicrosoftApiToken microsoftApiToken, List list, int maxRows)
        {
            _sharePointToken = microsoftApiToken.SharePointBearerTokenString;

            var spItems = GetAllSPItems(_sharePointToken, list, maxRows);
            return Task.FromResult(Enumerate(spItems, spItem => spItem.ToModel()));
        }

        /// <summary>
        /// Invokes <paramref name="processPage"/> for each page of the list, each with its own context.
        /// </summary>
        private void PageWithContext<TElement>(
            string sharePointToken,
            string operationName,
            IEnumerable<TElement> list,
            Action<IEnumerable<TElement>, ClientContext> processPage,
            int pageSize = DefaultPageSize)
        {
            var pager = new CollectionPager<TElement>(list, pageSize);
            foreach (IEnumerable<TElement> page in pager)
            {
                DoWithContext<string>(sharePointToken, $"{operationName}.{nameof(PageWithContext)}", context =>
                {
                    processPage(page, context);
                    return null;
                });
            }
        }

        private ClientContext GetContext(string sharePointToken, string operationName)
        {
            return new ClientContext(sharePointToken, operationName, HostUrl, SiteName, UserAgent);
        }

        private void DoWithContext(string sharePointToken, string operationName, Action<ClientContext> doWork)
        {
            DoWithContext<string>(sharePointToken, operationName, context =>
            {
                doWork(context);
                return null;
            });
        }

        /// <summary>
        /// Lets callers do some block of work with the context, but the context lifetime is managed
        /// including: declaring successful completion, or reporting the failure before rethrowing it.
        /// The intent is for suppliers to be able to only write the method to with with the provided
        /// ClientContext and not worry about the rest of the boilerplate stuff.
        /// </summary>
        private TResult DoWithContext<TResult>(string sharePointToken, string operationName, Func<ClientContext, TResult> doWork)
        {
            using (var context = GetContext(sharePointToken, operationName))
            {
                try
                {
                    var result = doWork(context);
                    context.Complete();
                    return result;
                }
                catch (Exception ex)
                {
                    context.Failed(ex);
                    throw;
                }
            }
        }

        private IEnumerable<TResult> Enumerate<TSource, TResult>(IEnumerable<TSource> sourceList, Func<TSource, TResult> selector)
        {
            List<TResult> collectedSPList = new List<TResult>();

            if (sourceList == null)
            {
                return collectedSPList;
            }

            foreach (TSource sourceItem in sourceList)
            {
                collectedSPList.Add(selector(sourceItem));
            }
            return collectedSPList;
        }

        /// <summary>
        /// EnsureListPresent - compare the provided fields against the existing fields by name; return
        /// any new fields.
        /// </summary>
        private IEnumerable<Field> GetNewFields(IEnumerable<Field> requiredFields, FieldCollection existingFields)
        {
            var existingHashed = new HashSet<string>(Enumerate(existingFields, f => f.Title));
            return requiredFields.Where(req => !existingHashed.Contains(req.Title, StringComparer.InvariantCulture));
        }

        /// <summary>
        /// Adds fields to a list.
        /// </summary>
        private void AddFields(string sharePointToken, List list, IEnumerable<Field> fieldsToAdd)
        {
            if (!fieldsToAdd.Any())
            {
                return;
            }

            DoWithContext(sharePointToken, $"{nameof(AddFields)}({list.Title})", context =>
            {
                Microsoft.SharePoint.Client.List spList = context.SPContext.Web.Lists.GetByTitle(list.Title);

                foreach (Field field in fieldsToAdd)
                {
                    spList.Fields.AddFieldAsXml(
                        field.ToFieldXml(),
                        true,
                        AddFieldOptions.DefaultValue);
                }

                context.ExecuteWithRetry();
            });
        }

        private void DeleteKnownItems(string sharePointToken, List list, IEnumerable<Microsoft.SharePoint.Client.ListItem> items)
        {
            DeleteKnownItems(sharePointToken, list, Enumerate(items, item => item.Id));
        }

        private void DeleteKnownItems(string sharePointToken, List list, IEnumerable<int> ids)
        {
            PageWithContext(
                sharePointToken,
                $"{nameof(DeleteKnownItems)}({list.Title})",
                ids,
                (page, context) =>
                {
                    var spList = context.SPContext.Web.Lists.GetByTitle(list.Title); 
                    foreach (int id in page)
                    {
                        spList.GetItemById(id).DeleteObject();
                    }
                    context.ExecuteWithRetry();
                },
                pageSize: DefaultPageSize);
            _currentIdMapListTitle = null;
        }

        private IEnumerable<Microsoft.SharePoint.Client.ListItem> GetAllSPItems(string sharePointToken, List list, int maxRows = SharePointQueryRowLimit)
        {
            return DoWithContext(sharePointToken, $"{nameof(GetAllSPItems)}({list.Title})", context =>
            {
                Microsoft.SharePoint.Client.List spList = context.SPContext.Web.Lists.GetByTitle(list.Title);
                CamlQuery all = CamlQuery.CreateAllItemsQuery(maxRows);
                ListItemCollection results = spList.GetItems(all);
                context.SPContext.Load(results);
                context.ExecuteWithRetry();

                return results;
            });
        }

        /// <summary>
        /// Gets the mapped ID for each item in the list as represented in SharePoint.
        /// </summary>
        private Dictionary<string, int> GetIdMap(string sharePointToken, List list)
        {
            if (_currentIdMapListTitle != list.Title)
            {
                _currentIdMap = LoadFullIdMap(sharePointToken, list);
                _currentIdMapListTitle = list.Title;
            }

            return _currentIdMap;
        }

        private Dictionary<string, int> LoadFullIdMap(string sharePointToken, List list)
        {
            Dictionary<string, int> itemIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            int maxId = -1;
            bool doneLastPage = false;
            do
            {
                DoWithContext(sharePointToken, $"{nameof(LoadFullIdMap)}({list.Title})", context =>
                {
                    Microsoft.SharePoint.Client.List spList = context.SPContext.Web.Lists.GetByTitle(list.Title);

                    // Whole page, limited by rows
                    ListItemCollection results = spList.GetItems(QueryRowsAfter(maxId, SharePointQueryRowLimit));
                    context.SPContext.Load(results);
                    context.ExecuteWithRetry();

                    foreach (Microsoft.SharePoint.Client.ListItem spItem in results)
                    {
                        var listItem = spItem.ToModel();
                        maxId = Math.Max(spItem.Id, maxId);
                        itemIds.Add(listItem.Values[list.PrimaryKeyFieldName].ToString(), spItem.Id);
                    }

                    doneLastPage = results.Count == 0;
                });
            } while (!doneLastPage);

            return itemIds;
        }

        private CamlQuery QueryRowsAfter(int rowId, int rowLimit)
        {
            CamlQueryBuilder cqb = new CamlQueryBuilder();
            string viewXml = cqb.GetRowsAfterView(rowId, rowLimit);

            return new CamlQuery
            {
                ViewXml = viewXml
            };
        }

#endregion
    }
}
