using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange;
using Sage.Data.Exchange.DataQuery.Graph;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Engine.Workers.Deltas;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Sage.OverDrive.SharePoint.Client;
using Sage.OverDrive.SharePoint.Schema;

namespace Sage.OverDrive.SharePoint
{
    internal class SharePointUploadContext : SharePointBaseContext, IDataSyncUploadContext
    {
        public SharePointUploadContext(SharePointConnectivityAdapter adapter, DataContext context, IServiceProvider serviceProvider)
            : base(adapter, context, serviceProvider)
        {
        }

        public UpsertListResult Changed { get; private set; }
        protected List List { get; private set; }
        protected IIdCache IdCache => ServiceProvider.GetService<IIdCache>();

        public async Task Complete()
        {
            // set current schema to null so that any changed items are deleted
            // before completing the upload.
            await SetCurrentSchema(null);
        }

        public async Task UploadResults(IEnumerable<IResult> results)
        {
            // Data results first, followed by verb results and then the other
            // types
            var queryResults = results.OfType<IDataQueryResult>();
            await UploadDataQueryResults(queryResults);

            var verbResults = results.OfType<IVerbResult>();
            await UploadVerbResults(verbResults);

            FinishResults(results.Except(queryResults).Except(verbResults));
        }

        private async Task SetCurrentSchema(ObjectSchema newSchema)
        {
            if (_currentSchema == newSchema)
            {
                return;
            }

            var microsoftApiToken = await MicrosoftApiToken.GetToken();

            // Process the extents of touched items based on these rules:
            //   if the list was just created it is already completely empty,
            //      so there is no need to do a delete of any items (and so no
            //      list items are deleted at all)
            //   if the list already existed and the API is in push mode, delete
            //      all of the items before doing the calls to AddItems have to
            //      re-create all of the items from scratch
            //   if the API is in delta mode, and this is the first push or delta
            //      to this collection, it's a complete refresh, so apply all
            //      list item deletes for list items that were not touched during
            //      this upload operation, while leaving those alone that were
            //      added or updated
            //   if the API is in delta mode, and this in not the first push or
            //      delta to this collection, apply only those list item deletes
            //      that were determined from the ID cache, and leave all other
            //      list items alone that were not touched during this upload
            //      operation.
            await ProcessTouchedItems(microsoftApiToken);

            _currentSchema = newSchema;
            if (_currentSchema != null)
            {
                var upsertListResult = await SchemaManager.UpsertList(microsoftApiToken, Context.PushMode, _currentSchema);

                Changed = upsertListResult.Item1;
                List = upsertListResult.Item2;

                if (Context.PushMode != DataSyncPushMode.Push &&
                    Changed == UpsertListResult.Created)
                {
                    Office365Context.SyncState.AddProtectedResource(_currentSchema, SyncResourceKinds.List);
                }

                // clear out the id and object cache if push mode is set
                if (Context.PushMode == DataSyncPushMode.Push)
                {
                    var dataContext = GetDataContext(_currentSchema);
                    ServiceProvider.GetService<IObjectCache>().DeleteObjects(dataContext);
                    ServiceProvider.GetService<IIdCache>().RemoveQuery(dataContext);
                }
            }
        }

        private async Task ProcessTouchedItems(MicrosoftApiToken microsoftApiToken)
        {
            if (_currentSchema != null)
            {
                if (!ListSchema.IsVerbList(_currentSchema.Name))
                {
                    var context = GetDataContext(_currentSchema);

                    if (Changed == UpsertListResult.Created ||
                        Context.PushMode == DataSyncPushMode.Discover)
                    {
                        // new list, any items that don't have an ID associated
                        // with them are stale and should be deleted, as well as
                        // marking the new items as touched. otherwise in discover
                        // mode
                        IdCache.MarkAsTouched(context, _touchedIds);
                    }
                    else
                    {
                        // if we have this state, we should use it, otherwise we
                        // need to remove everything that was not touched this operation
                        IEnumerable<string> untouched = null;
                        var removeUntouched = false;
                        if (IdCache.HasState(context))
                        {
                            untouched = IdCache.GetUntouched(context, _touchedIds);
                        }
                        else
                        {
                            removeUntouched = true;
                        }

                        IdCache.MarkAsTouched(context, _touchedIds);

                        if (removeUntouched)
                        {
                            await SharePointClient.DeleteExcept(microsoftApiToken, List, _touchedIds);
                        }
                        else if (untouched != null && untouched.Any())
                        {
                            await SharePointClient.Delete(microsoftApiToken, List, untouched);
                            IdCache.Remove(context, untouched);
                        }
                    }
                }

                _touchedIds.Clear();
            }
        }

        private void FinishResults(IEnumerable<IResult> results)
        {
            foreach (var result in results)
            {
                result.OnUploadComplete();
            }
        }

        private async Task UploadDataQueryResults(IEnumerable<IDataQueryResult> results)
        {
            var microsoftApiToken = await MicrosoftApiToken.GetToken();

            foreach (var result in results)
            {
                Office365Context.ChangedResources.Add(result.Schema.Name);

                // don't mess with anything if we're setup to discover
                // and there is nothing to upload
                if (Context.PushMode == DataSyncPushMode.Discover &&
                    result.NewJsonArray == EmptyJsonArray &&
                    result.ExistingJsonArray == EmptyJsonArray)
                {
                    continue;
                }

                await SetCurrentSchema(result.Schema);

                if (Context.PushMode == DataSyncPushMode.Push ||
                    Office365Context.SyncState.CanUploadContents(
                        result.Schema, SyncResourceKinds.List))
                {
                    await AddItems(microsoftApiToken, List, result);
                    await UpdateItems(microsoftApiToken, List, result);

                    result.OnUploadComplete();
                }
            }
        }

        private async Task UploadVerbResults(IEnumerable<IVerbResult> results)
        {
            var microsoftApiToken = await MicrosoftApiToken.GetToken();
            foreach (var result in results)
            {
                string domain = null, scope = null;

                if (result is IVerbResultWithContext verbResultWithContext
                    && !string.IsNullOrEmpty(verbResultWithContext.Location))
                {
                    var parts = verbResultWithContext.Location.Split('.');

                    if (parts.Length > 0)
                    {
                        domain = parts[0];
                    }

                    if (parts.Length > 1)
                    {
                        scope = parts[1];
                    }
                }

                await AddVerbResponse(microsoftApiToken, result, domain, scope);
                await DeleteVerbRequest(microsoftApiToken, result, domain, scope);
                domain = scope = null;
            }
        }

        private async Task AddVerbResponse(MicrosoftApiToken microsoftApiToken, IVerbResult result, string domain, string scope)
        {
            var schema = SystemObjectSchemaFactory.GetVerbResultsSchema();

            schema.Domain = domain;
            schema.Scope = scope;

            await SetCurrentSchema(schema);

            var listItem = GetVerbResponseListItem(result);
            await SharePointClient.UpsertItems(microsoftApiToken, List, new[] { listItem });
        }

        private ListItem GetVerbResponseListItem(IVerbResult result)
        {
            var listItem = new ListItem();

            listItem.Values["id"] = result.VerbId.ToString();
            listItem.Values["clientId"] = result.ClientId;
            listItem.Values["messages"] = GetMessagesValue(result.Messages);
            listItem.Values["state"] = result.State.ToString();
            listItem.Values["payload"] = result.VerbJsonObject;

            if (result is IVerbResultWithContext resultWithContext)
            {
                var envelope = resultWithContext.VerbEnvelope;

                listItem.Values["userId"] = envelope.UserId;
                listItem.Values["extensionProperties"] = envelope.ExtensionProperties?.ToString();
                listItem.Values["hash"] = envelope.Hash;
                listItem.Values["verb"] = envelope.Verb;
                listItem.Values["created"] = envelope.Created;
            }

            listItem.Values["lastModified"] = System.DateTime.UtcNow.ToString("u");

            listItem.Values = listItem.Values.ToDictionary(pair => $"{SharePointSchemaManager.FieldPrefix}{pair.Key}", pair => pair.Value);

            return listItem;
        }

        private object GetMessagesValue(IList<NotificationMessage> messages)
        {
            if (messages == null || !messages.Any())
            {
                return null;
            }

            return JsonConvert.SerializeObject(messages);
        }

        private async Task DeleteVerbRequest(MicrosoftApiToken microsoftApiToken, IVerbResult result, string domain, string scope)
        {
            var schema = SystemObjectSchemaFactory.GetVerbSchema();

            schema.Domain = domain;
            schema.Scope = scope;

            await SetCurrentSchema(schema);

            await SharePointClient.Delete(microsoftApiToken, List, new[] { result.VerbId.ToString() });
        }

        private ListItem GetListItem(ObjectSchema schema, JObject resultItem)
        {
            var listItem = new ListItem();
            foreach (var prop in schema.Properties)
            {
                if (!prop.Name.Equals(OverDriveSchema.sysisdeleted, System.StringComparison.InvariantCultureIgnoreCase) &&
                    resultItem.TryGetValue(prop.Name, out var value))
                {
                    try
                    {
                        if (value.Type != JTokenType.Null)
                        {
                            listItem.Values[SharePointSchemaManager.GetFieldTitle(prop.Name)] = value.ToObject(prop.Type);
                        }
                    }
                    catch
                    {
                        // values that cannot be converted are skipped
                    }
                }
            }

            return listItem;
        }

        private async Task AddItems(MicrosoftApiToken microsoftApiToken, List list, IDataQueryResult result)
        {
            await UpsertItems(microsoftApiToken, result.Schema, list, result.NewJsonArray);
        }

        private async Task UpdateItems(MicrosoftApiToken microsoftApiToken, List list, IDataQueryResult result)
        {
            await UpsertItems(microsoftApiToken, result.Schema, list, result.ExistingJsonArray);
        }

        private async Task UpsertItems(MicrosoftApiToken microsoftApiToken, ObjectSchema schema, List list, string jsonArray)
        {
            if (jsonArray == EmptyJsonArray)
            {
                return;
            }

            var parsed = JArray.Parse(jsonArray);

            var keyName = schema.Key?.Name;
            if (keyName != null)
            {
                foreach (JObject result in parsed)
                {
                    _touchedIds.Add(result[keyName].Value<string>());
                }
            }

            var worker = ApplyPrivateDeltas(schema, parsed, out var insertArray, out var toUpdateArray, out var toDeleteArray);

            if (insertArray.Any())
            {
                var addItems = new List<ListItem>();
                foreach (JObject result in insertArray)
                {
                    addItems.Add(GetListItem(schema, result));
                }
                await SharePointClient.AddItems(microsoftApiToken, list, addItems);
            }

            if (toUpdateArray.Any())
            {
                var updateItems = new List<ListItem>();
                foreach (JObject result in toUpdateArray)
                {
                    updateItems.Add(GetListItem(schema, result));
                }
                await SharePointClient.UpdateItems(microsoftApiToken, list, updateItems);
            }

            if (toDeleteArray.Any())
            {
                var deleteItems = new List<string>();
                foreach (JObject result in toDeleteArray)
                {
                    if (result.TryGetValue(schema.Key.Name, out var idvalue))
                    {
                        deleteItems.Add(idvalue.ToString());
                    }
                }
                await SharePointClient.Delete(microsoftApiToken, list, deleteItems);
            }

            worker.SaveState();
        }

        private ProcessDeltasWorker ApplyPrivateDeltas(ObjectSchema schema, JArray parsed, out JArray toInsert, out JArray toUpdate, out JArray toDelete)
        {
            var context = GetDataContext(schema);
            var worker = new ProcessDeltasWorker(ServiceProvider, context, context.Query, null);

            var result = worker.Process(schema, parsed, false);

            toInsert = new JArray();
            toDelete = new JArray();
            toUpdate = new JArray();

            foreach (JObject item in result.NewArray)
            {
                toInsert.Add(item);
            }

            foreach (JObject item in result.ExistingArray)
            {
                if (item.TryGetValue(OverDriveSchema.sysisdeleted, out var isDeleted) && IsTruthy(isDeleted.ToString()))
                {
                    toDelete.Add(item);
                }
                else { toUpdate.Add(item); }
            }

            return worker;
        }

        private DataContext GetDataContext(ObjectSchema schema)
        {
            // Provide a dummy context purely to set the schema for flow where
            // we only want to write to the cache and there's no query
            return new DataContext(ServiceProvider, Adapter,
                Context.Dataset, new NullDataQuery(schema.Name),
                Context.PushMode, schema.SecurityCategory);
        }

        private bool IsTruthy(string value)
        {
            if (bool.TryParse(value, out var result))
            {
                return result;
            }

            return int.TryParse(value, out var intResult) && intResult != 0;
        }

        private ObjectSchema _currentSchema;
        private readonly HashSet<string> _touchedIds = new HashSet<string>();
    }
}
