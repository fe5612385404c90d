/*
 * Wraps Microsoft Graph calls that manage SharePoint lists, columns and items in a group's root
 * site: it creates lists and missing columns, reads lists and items, and adds, updates and deletes
 * items. Every request goes through InvokeGraphOperation, which fetches the current token and
 * group id, records telemetry when enabled, and retries once after a forced token refresh if the
 * call fails with 401. Bulk adds and deletes are sent as Graph $batch requests in chunks by
 * MakeBatch and ProcessBatch. These retry throttled responses and server errors, asking a
 * per-operation callback whether an item still needs work. A cached map from primary-key value to
 * row id, keyed by group and list title, is shared across calls and cleared after operations that
 * add or remove items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Common.Security;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Microsoft.Graph.Telemetry;
using Sage.Core.Services.Telemetry;

namespace Sage.OverDrive.SharePoint.Client.Graph
{
    public class GraphSharePointClient
    {
        #region GraphS

        /// <summary>
        /// Absolute URL templates: {0} is the base URI, {1} the API version, {2} the group id and
        /// {3} the list title; a {4} is a row id or a filter field name.
        /// </summary>
        private const string _getListsforASite = "{0}/{1}/groups/{2}/sites/root/lists";
        private const string _checkListExists = "{0}/{1}/groups/{2}/sites/root/lists/{3}";
        private const string _postFields = "{0}/{1}/groups/{2}/sites/root/lists/{3}/columns";

        private const string _getItems = "{0}/{1}/groups/{2}/sites/root/lists/{3}/items?expand=fields";
        private const string _getItemWithFilter = "{0}/{1}/groups/{2}/sites/root/lists/{3}/items?$filter=fields/{4} eq '{5}'";
        private const string _item = "{0}/{1}/groups/{2}/sites/root/lists/{3}/items/{4}";
        private const string _updateItemFields = "{0}/{1}/groups/{2}/sites/root/lists/{3}/items/{4}?expand=fields";
        /// <summary>
        /// The three batch templates below are relative paths without base URI or version, because
        /// they go inside the body posted to this $batch endpoint.
        /// </summary>
        private const string _batch = "{0}/{1}/$batch";
        private const string _addBatchItems = "/groups/{0}/sites/root/lists/{1}/items";
        private const string _deleteBatchItems = "/groups/{0}/sites/root/lists/{1}/items/{2}";
        private const string _deleteBatchLists = "/groups/{0}/sites/root/lists/{1}";
        /// <summary>
        /// Matches the 20-request limit of Graph JSON batching; MakeBatch never puts more than this
        /// many requests in one $batch call.
        /// </summary>
        public const int BatchSizeLimit = 20;

        /// <summary>
        /// Upper bound on attempts of one batch in ProcessBatch, counting the first send.
        /// </summary>
        private const int NumRetries = 10;
        /// <summary>
        /// Pause taken once per failure pass before the first existence check on server-error
        /// items.
        /// </summary>
        private const double CheckExistsDelaySeconds = 1;
        /// <summary>
        /// Cache key ("groupId/title") for _currentIdMap; setting it to null forces GetIdMap to
        /// reload on its next call.
        /// </summary>
        private string _currentIdMapListTitle;
        /// <summary>
        /// Maps primary-key values (case-insensitive) to SharePoint row ids for the list named by
        /// _currentIdMapListTitle.
        /// </summary>
        private Dictionary<string, int> _currentIdMap;

        /// <summary>
        /// May be null; TryInvokeGraphOperation then skips telemetry.
        /// </summary>
        private ITelemetryService _telemetryService;
        private readonly IGraphRequest _graphSharePointRequest;
        public const string FieldPrefix = "od_";     

        public const string ListPrefix = "sage.overdrive";        
        protected string _baseUri = string.Empty;
        protected string _version = string.Empty;

        /// <summary>
        /// Only the request object is null-checked; base URI and version are used as given in every
        /// absolute URL.
        /// </summary>
        public GraphSharePointClient(IGraphRequest graphSharePointRequest, ITelemetryService telemetryService, string baseUri, string version)
        {
            _baseUri = baseUri;
            _version = version;
            _graphSharePointRequest = graphSharePointRequest ?? throw new ArgumentNullException(nameof(graphSharePointRequest));
            _telemetryService = telemetryService;
        }

        public async Task AddItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> items)
        {
            // Each item becomes a batched POST of its Values; after a server error the item is
            // resent only if no row with its od_id value exists yet, so a write that succeeded
            // despite the error is not duplicated.
            await MakeBatch(microsoftApiToken, $"{nameof(AddItems)}({list.Title})",
                items, item =>
                {
                    var listItem = new Core.Microsoft.Graph.Entities.ListItem
                    {
                        Values = item.Values
                    };
                    return new BatchRequest
                    {
                        Method = "POST",
                        URL = string.Format(_addBatchItems, microsoftApiToken.GroupId, list.Title),
                        Body = listItem
                    };
                },
                async item =>
                {
                    var id = (string)item.Values["od_id"];
                    var exists = await ItemExists(microsoftApiToken, list, "od_id", id);
                    return !exists;
                });
            // New rows change the key-to-row-id map, so the cache is invalidated.
            _currentIdMapListTitle = null;
        }

        public async Task Delete(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToDelete)
        {

            // Keys with no row in the map are skipped silently; only known row ids are deleted,
            // one request each.
            var itemIds = await GetIdMap(microsoftApiToken, list);
            var itemsToDelete = new List<int>();
            foreach (var id in idsToDelete)
            {
                if (itemIds.TryGetValue(id, out var rowId))
                {
                    itemsToDelete.Add(rowId);
                }
            }            

            if (itemsToDelete.Count() > 0)
            {
                await DeleteKnownItems(microsoftApiToken, list, itemsToDelete);
            }
        }

        public async Task DeleteAllItems(MicrosoftApiToken microsoftApiToken, List list)
        {
            // Reads every item first so each DELETE can carry the row id; after a server error an
            // item is resent only while a row with its od_id still exists.
            var items = await GetAllSPItems(microsoftApiToken, list);
            await MakeBatch(microsoftApiToken, $"{nameof(DeleteAllItems)}({list.Title})", items,
                item => new BatchRequest
                {
                    Id = item.Id,
                    Method = "DELETE",
                    URL = string.Format(_deleteBatchItems, microsoftApiToken.GroupId, list.Title, item.Id)                    
                },
                async item =>
                {
                    var id = (string)item.Values["od_id"];
                    var exists = await ItemExists(microsoftApiToken, list, "od_id", id);
                    return exists;
                });
            _currentIdMapListTitle = null;
        }

        public async Task DeleteExcept(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<string> idsToKeep)
        {
            // Keys to keep are turned into row ids, unknown keys become -1 and are dropped; every
            // mapped row id not in that set is deleted. Example: map {a:1, b:2, c:3}, keep {a, x}
            // gives delete {2, 3}.
            var itemIds = await GetIdMap(microsoftApiToken, list);
            var itemsToKeep = from id in idsToKeep
                              select itemIds.TryGetValue(id, out var rowId) ? rowId : -1 into id
                              where id >= 0
                              select id;
            var itemsToDelete = itemIds.Values.Except(itemsToKeep);

            if (itemsToDelete.Count() > 0)
            {
                await DeleteKnownItems(microsoftApiToken, list, itemsToDelete);
            }
        }

        public async Task DeleteLists(MicrosoftApiToken microsoftApiToken, IEnumerable<List> lists)
        {
            // Lists are deleted by title in batches; after a server error a list is retried only
            // while it can still be read.
            await MakeBatch(microsoftApiToken, nameof(DeleteLists), lists,
                item => new BatchRequest
                {                    
                    Method = "DELETE",
                    URL = string.Format(_deleteBatchLists, microsoftApiToken.GroupId, item.Title)
                },
                async item =>
                {
                    var list = await GetListByTitle(microsoftApiToken, item.Title);
                    return list != null;
                });
            _currentIdMapListTitle = null;
        }

        public async Task<UpsertListResult> EnsureListPresent(MicrosoftApiToken microsoftApiToken, List list)
        {
            // Looks the list up by title and creates it if absent, then compares the required
            // fields with the list's existing columns and adds any that are missing.
            var bearerToken = microsoftApiToken.GraphBearerToken;
            bool isNewList = false;
            var listPresent = await GetListByTitle(microsoftApiToken, list.Title);
            if (listPresent == null)
            {
                listPresent = await CreateList(microsoftApiToken, list);
                isNewList = true;
            }

            var fields = await GetFields(microsoftApiToken, list.Title);
            var missingFields = GetNewFields(list.Fields, fields);
            if (missingFields.Any())
            {
                listPresent.Fields = await AddFields(microsoftApiToken, missingFields, list.Title);
            }

            // Creation wins over modification: a new list reports Created even if columns were
            // added afterwards.
            if (isNewList)
            {
                return UpsertListResult.Created;
            }

            if (missingFields.Any())
            {
                return UpsertListResult.Modified;
            }

            return UpsertListResult.NoChanges;
        }

        public async Task<IEnumerable<ListItem>> GetAllItems(MicrosoftApiToken microsoftApiToken, List list, int maxRows = 5000)
        {
            SecureString refreshedToken = null;

            // The lambda records the token it was given so deserialisation below uses the same
            // token the request was sent with.
            var getresponse = await InvokeGraphOperation(microsoftApiToken, nameof(GetAllItems), async (graphToken, groupId) =>
            {
                refreshedToken = graphToken;
                return await _graphSharePointRequest.SendRequestWithClient(string.Format(_getItems, _baseUri, _version, groupId, list.Title), graphToken, _HttpMethod.GET);
            });

            var spitems = getresponse?.DeserializeGroup<Core.Microsoft.Graph.Entities.ListItem>(refreshedToken, _graphSharePointRequest);

            var items = new List<ListItem>();

            // Only the field values are copied into the returned items; the row id is not.
            foreach (var item in spitems)
            {
                var listItem = new ListItem
                {
                    Values = item.Values
                };
                items.Add(listItem);
            }

            return items;
        }        

        public async Task<IEnumerable<List>> GetLists(MicrosoftApiToken microsoftApiToken)
        {
            SecureString refreshedToken = null;

            var response = await InvokeGraphOperation(microsoftApiToken, nameof(GetLists), async (graphToken, groupId) =>
            {
                refreshedToken = graphToken;
                return await _graphSharePointRequest.SendRequestWithClient(string.Format(_getListsforASite, _baseUri, _version, groupId), graphToken, _HttpMethod.GET);
            });

            var spLists = response?.DeserializeGroup<Core.Microsoft.Graph.Entities.List>(refreshedToken, _graphSharePointRequest);
            // Only lists whose title starts with ListPrefix are returned, each reduced to title
            // and description.
            var lists = spLists.Where(list => list.Title.StartsWith(ListPrefix));
            {
                var result = new List<List>();
                foreach (var spList in lists)
                {
                    var list = new List
                    {
                        Description = spList.Description,
                        Title = spList.Title
                    };
                    result.Add(list);
                }
                return result;
            }            
        }

        public async Task UpdateItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpdate)
        {
            // Items are matched to rows through the cached id map by their primary-key field;
            // items whose key has no row are skipped without error.
            var itemIds = await GetIdMap(microsoftApiToken, list);
            var itemToUpdate = new Core.Microsoft.Graph.Entities.ListItem();

            foreach (var newItem in itemsToUpdate)
            {
                var fieldsToUpdate = new Core.Microsoft.Graph.Entities.ListItem();
                var key = newItem.Values[list.PrimaryKeyFieldName].ToString();
                if (itemIds.TryGetValue(key, out var rowId))
                {
                    // The current row is fetched so unchanged values can be left out of the PATCH.
                    var oldItem = await GetItemById(microsoftApiToken, list.Title, rowId);
                    itemToUpdate = oldItem;

                    foreach (var field in newItem.Values)
                    {
                        var fieldname = field.Key;
                        var prevValue = itemToUpdate[fieldname];
                        {
                            // A new field goes into the PATCH unless the same key and value pair
                            // already appears among the stored fields whose key contains
                            // FieldPrefix. Example: stored od_name "A", od_qty 4; new od_name "A",
                            // od_qty 5 sends only od_qty.
                            var modifiedFields = itemToUpdate.Values.Where(f => f.Key.Contains(FieldPrefix));

                            if (!modifiedFields.Contains(field))
                            {
                                fieldsToUpdate.SetValue(fieldname, field.Value);
                            }
                        }
                                
                    }                    
                    // One PATCH per matched item, sent even when no field differed.
                    await UpdateItem(microsoftApiToken, list.Title, fieldsToUpdate, rowId);
                }
            }
        }

        public async Task UpsertItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<ListItem> itemsToUpsert)
        {
            // The map is read once; each item then goes to UpdateItems if its key has a row,
            // otherwise to AddItems, one request per item.
            var itemIds = await GetIdMap(microsoftApiToken, list);

            foreach (var item in itemsToUpsert)
            {
                var key = item.Values[list.PrimaryKeyFieldName].ToString();
                if (itemIds.TryGetValue(key, out var rowId))
                {
                    await UpdateItems(microsoftApiToken, list, new[] { item });
                }
                else
                {
                    await AddItems(microsoftApiToken, list, new[] { item });
                }
            }
        }

        /// <summary>
        /// Splits items into chunks of BatchSizeLimit, gives each request a string Id from a
        /// counter that runs across all chunks, and keeps an Id-to-item map for the current chunk
        /// so failed responses can be traced back to their items.
        /// </summary>
        private async Task MakeBatch<TRequest>(MicrosoftApiToken microsoftApiToken, string commandName, IEnumerable<TRequest> items, Func<TRequest, BatchRequest> createRequest, Func<TRequest, Task<bool>> shouldRetry)
        {
            int count = 0;
            var totalRequests = items.Count();
            var batchRequestCount = 0;
            // Example: 45 items give Ceiling(45 / 20) = 3 chunks of 20, 20 and 5, with request Ids
            // "0" to "44".
            var batchCount = (int)Math.Ceiling((double)totalRequests / BatchSizeLimit);
            var requestMap = new Dictionary<string, TRequest>();
            var listItemBatchRequest = new List<BatchRequest>();
            var contentType = new ContentType
            {
                Content_Type = "application/json"
            };

            for (var batchIndex = 0; batchIndex < batchCount; batchIndex++)
            {
                // Reused collections are emptied per chunk; requestMap therefore only resolves Ids
                // of the chunk being processed.
                requestMap.Clear();
                listItemBatchRequest.Clear();

                foreach (var item in items.Skip(batchRequestCount * BatchSizeLimit).Take(BatchSizeLimit))
                {
                    var batchRequest = createRequest(item);
                    batchRequest.Id = (count++).ToString();
                    batchRequest.Headers = contentType;
                    listItemBatchRequest.Add(batchRequest);

                    requestMap[batchRequest.Id] = item;
                }

                var batch = new BatchRequestCollection
                {
                    Requests = listItemBatchRequest
                };

                await ProcessBatch(microsoftApiToken, commandName, batch, async response =>
                {
                    // Client errors are never retried through the item callback; only 5xx
                    // responses reach shouldRetry.
                    if (response.Status < 500)
                    {
                        return false;
                    }

                    var item = requestMap[response.Id];
                    return await shouldRetry(item);
                });

                batchRequestCount++;
            }
        }

        /// <summary>
        /// Sends the batch repeatedly until no response needs a retry, throwing on unrecoverable
        /// failures or after NumRetries attempts; on each retry the batch is narrowed to the
        /// requests whose Ids need another try.
        /// </summary>
        private async Task ProcessBatch(MicrosoftApiToken microsoftApiToken, string operationName, BatchRequestCollection batch, Func<BatchResponse, Task<bool>> shouldRetry)
        {
            var tryNumber = 1;
            while (tryNumber <= NumRetries)
            {
                IEnumerable<BatchResponse> failures;
                try 
                {
                    var result = await InvokeGraphOperation(microsoftApiToken, operationName,
                        async (graphToken, groupId) =>
                        await _graphSharePointRequest.SendRequestWithClient(string.Format(_batch, _baseUri, _version), graphToken, _HttpMethod.POST, body: batch));

                    // Responses below 400 count as done; only status 400 and above are examined
                    // further.
                    failures = result.DeserializeObject<BatchResponseCollection>().Responses.Where(r => r.Status >= 400);
                    

                }
                catch (TaskCanceledException ex)
                {
                    Trace.WriteLine("Timeout when executing batch. Checking all retry statuses.");
                    // A timeout leaves the outcome of every request unknown, so each one is
                    // treated as a 504 and goes through the existence check in shouldRetry.
                    failures = batch.Requests.Select(req => new BatchResponse
                    {
                        Id = req.Id,
                        Status = 504  // gateway timeout
                    });
                }
                var retries = new List<BatchResponse>();
                var throwFailures = new List<BatchResponse>();
                // Sorts failures into retries and hard failures; a hard failure aborts the whole
                // operation even if other items could be retried.
                await CheckBatchForRetriesAndFailures(shouldRetry, failures, retries, throwFailures);

                if (throwFailures.Any())
                {
                    throw new Exception($"Batch items failed '{operationName}' with statuses {string.Join(",", throwFailures.Select(f => f.Status.ToString()))}");
                }

                if (retries.Any())
                {
                    Trace.WriteLine($"Retries (try number = {tryNumber}) in '{operationName}' with statuses {string.Join(",", retries.Select(f => f.Status.ToString()))}");
                    var retryIds = new HashSet<string>(retries.Select(r => r.Id));
                    // Keeps the original Ids, so responses to the resend still map back through
                    // the caller's requestMap.
                    batch.Requests = batch.Requests.Where(req => retryIds.Contains(req.Id)).ToList();
                }                
                else
                {
                    return;
                }

                if (tryNumber < NumRetries)
                {
                    // Backoff doubles from 10 s and is capped at 120 s: tries 1 to 4 wait 10, 20,
                    // 40 and 80 s, later tries 120 s; there is no wait after the last try.
                    await Task.Delay(Math.Min(10000 * (int)Math.Pow(2, (tryNumber - 1)), 120000));
                }
                tryNumber++;
            }

            throw new Exception($"Batch retry count exceeded in {operationName} after {NumRetries} tries.");
        }

        /// <summary>
        /// Classifies each failure in order: 429 is always retried, an invalidRequest error code is
        /// ignored, any other status below 500 is fatal, and a server error is retried only if
        /// shouldRetry says so.
        /// </summary>
        private static async Task CheckBatchForRetriesAndFailures(Func<BatchResponse, Task<bool>> shouldRetry, IEnumerable<BatchResponse> failures, List<BatchResponse> retries, List<BatchResponse> throwFailures)
        {
            bool haveWaited = false;
            foreach (var failure in failures)
            {
                if (_alwaysRetryStatuses.Contains(failure.Status))
                {
                    retries.Add(failure);
                }
                else if (IsUniqueConstraintViolation(failure))
                {
                    Trace.WriteLine("Ignoring conflict.");
                }
                else if (failure.Status < 500)
                {
                    throwFailures.Add(failure);
                }
                else
                {
                    // The delay is taken before the first server-error check in a pass and not
                    // again for later ones.
                    if (!haveWaited)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(CheckExistsDelaySeconds));
                        haveWaited = true;
                    }
                    var retry = await shouldRetry(failure);
                    if (retry)
                    {
                        Trace.WriteLine("Server error in batch, retrying item.");
                        retries.Add(failure);
                    }
                    else
                    {
                        Trace.WriteLine("Server error in batch, item does not need retrying.");
                    }
                }
            }
        }
        
        private static bool IsUniqueConstraintViolation(BatchResponse failure)
        {
            // Reads error.code from a JSON body; a body that is not a JObject, or has no code,
            // gives false.
            if (failure.Body is Newtonsoft.Json.Linq.JObject bodyObj)
            {
                var code = bodyObj["error"]?["code"]?.Value<string>();
                if (code == "invalidRequest")
                {
                    return true; // can't differentiate the duplicate key from other reasons for invalid request
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the given fields as a PATCH to the item's row id; fields not present in the body
        /// are not sent.
        /// </summary>
        private async Task UpdateItem(MicrosoftApiToken microsoftApiToken, string listTitle, Core.Microsoft.Graph.Entities.ListItem itemToUpdate, int rowId)
        {
            await InvokeGraphOperation(microsoftApiToken, $"{nameof(UpdateItem)}({listTitle})",
                async (graphToken, groupId) =>
                await _graphSharePointRequest.SendRequestWithClient(string.Format(_item, _baseUri, _version, groupId, listTitle, rowId), graphToken, _HttpMethod.PATCH, body: itemToUpdate));
        }

        private async Task DeleteItem(MicrosoftApiToken microsoftApiToken, string title, int id)
        {
            await InvokeGraphOperation(microsoftApiToken, $"{nameof(DeleteItem)}({title})",
                async (graphToken, groupId) =>
                await _graphSharePointRequest.SendRequestWithClient(string.Format(_item, _baseUri, _version, groupId, title, id), graphToken, _HttpMethod.DELETE));
        }

        /// <summary>
        /// Gets the list by title; returns null when the response is null, which EnsureListPresent
        /// and DeleteLists read as "list absent".
        /// </summary>
        private async Task<Core.Microsoft.Graph.Entities.List> GetListByTitle(MicrosoftApiToken microsoftApiToken, string title)
        {
            var response = await InvokeGraphOperation(microsoftApiToken, $"{nameof(GetListByTitle)}({title})",
                async (graphToken, groupId) => await _graphSharePointRequest.SendRequestWithClient(string.Format(_checkListExists, _baseUri, _version, groupId, title), graphToken, _HttpMethod.GET));
            return response?.DeserializeObject<Core.Microsoft.Graph.Entities.List>();
        }

        private async Task<IEnumerable<Core.Microsoft.Graph.Entities.Field>> GetFields(MicrosoftApiToken microsoftApiToken, string title)
        {
            SecureString refreshedToken = null;
            var response = await InvokeGraphOperation(microsoftApiToken, nameof(GetFields), async (graphToken, groupId) =>
            {
                refreshedToken = graphToken;
                return await _graphSharePointRequest.SendRequestWithClient(string.Format(_postFields, _baseUri, _version, groupId, title), graphToken, _HttpMethod.GET);
            });

            var fields = response?.DeserializeGroup<Core.Microsoft.Graph.Entities.Field>(refreshedToken, _graphSharePointRequest);

            // Only columns whose Title starts with FieldPrefix are returned, so EnsureListPresent
            // compares required fields against those columns alone.
            return fields.Where(field => field.Title.StartsWith(FieldPrefix));
        }

        private IEnumerable<Field> GetNewFields(IEnumerable<Field> requiredFields, IEnumerable<Core.Microsoft.Graph.Entities.Field> existingFields)
        {
            var existingHashed = new HashSet<string>(existingFields.Select(f => f.Title));
            // A required field is new when its Title has no case-sensitive match among the
            // existing column titles.
            return requiredFields.Where(req => !existingHashed.Contains(req.Title, StringComparer.InvariantCulture));
        }

        private async Task<Core.Microsoft.Graph.Entities.List> CreateList(MicrosoftApiToken microsoftApiToken, List list)
        {
            // The list is created with all its columns in one POST, using the generic list
            // template.
            var columns = GetColumns(list.Fields);

            var newList = new Core.Microsoft.Graph.Entities.List
            {
                Title = list.Title,
                Description = list.Description,
                ListInfo = new Core.Microsoft.Graph.Entities.ListInfo { Template = "genericList" },
                PrimaryKeyFieldName = list.PrimaryKeyFieldName,
                Columns = columns
            };
            var response = await InvokeGraphOperation(microsoftApiToken, $"{nameof(CreateList)}({list.Title})", 
                async (graphToken, groupId) =>
                await _graphSharePointRequest.SendRequestWithClient(string.Format(_getListsforASite, _baseUri, _version, groupId), graphToken, _HttpMethod.POST, body: newList));
            return response?.DeserializeObject<Core.Microsoft.Graph.Entities.List>();
        }

        private List<Core.Microsoft.Graph.Entities.Field> GetColumns(IEnumerable<Field> fieldsToAdd)
        {
            var columns = new List<Core.Microsoft.Graph.Entities.Field>();
           
            foreach (var field in fieldsToAdd)
            {
                var newField = CreateSPField(field);
                columns.Add(newField);
            }

            return columns;
        }

        /// <summary>
        /// Display name and title both come from the field's Title; the column type is set by
        /// GetSPColumnType, which mutates newField in place.
        /// </summary>
        private Core.Microsoft.Graph.Entities.Field CreateSPField(Field field)
        {
            var newField = new Core.Microsoft.Graph.Entities.Field
            {
                DisplayName = field.Title,
                Title = field.Title,
                IsIndexed = field.IsIndexed,
                EnforceUniqueValues = field.EnforceUniqueValues
            };
            GetSPColumnType(newField, field);
            return newField;
        }

        private async Task<IEnumerable<Core.Microsoft.Graph.Entities.Field>> AddFields(MicrosoftApiToken microsoftApiToken, IEnumerable<Field> fieldsToAdd, string title)
        {
            var result = new List<Core.Microsoft.Graph.Entities.Field>();
            // Columns are created one POST each; the returned collection holds the locally built
            // column objects, not the server's responses.
            if (!fieldsToAdd.Any())
            {
                return Enumerable.Empty<Core.Microsoft.Graph.Entities.Field>();
            }
            
            foreach (var field in fieldsToAdd)
            {
                var newField = CreateSPField(field);

                await InvokeGraphOperation(microsoftApiToken, $"{nameof(AddFields)}({title})",
                    async (graphToken, groupId) => 
                    await _graphSharePointRequest.SendRequestWithClient(string.Format(_postFields, _baseUri, _version, groupId, title), graphToken, _HttpMethod.POST, body: newField));
                result.Add(newField);
            }
            return result;
        }

        private async Task<IEnumerable<Core.Microsoft.Graph.Entities.ListItem>> GetAllSPItems(MicrosoftApiToken microsoftApiToken, List list)
        {
            SecureString refreshedToken = null;

            var response = await InvokeGraphOperation(microsoftApiToken, $"{nameof(GetAllSPItems)}({list.Title})", async (graphToken, groupId) =>
            {
                refreshedToken = graphToken;
                return await _graphSharePointRequest.SendRequestWithClient(string.Format(_getItems, _baseUri, _version, groupId, list.Title), graphToken, _HttpMethod.GET);
            });

            // Fetches all items of the list with their fields expanded; GetAllItems and
            // LoadFullIdMap build on this.
            return response?.DeserializeGroup<Core.Microsoft.Graph.Entities.ListItem>(refreshedToken, _graphSharePointRequest);
        }

        private async Task<bool> ItemExists(MicrosoftApiToken microsoftApiToken, List list, string identifierField, string identifierValue)
        {
            SecureString refreshedToken = null;
            var result = await InvokeGraphOperation(microsoftApiToken, $"{nameof(ItemExists)}({list.Title})", async (graphToken, groupId) =>
            {
                refreshedToken = graphToken;
                // Filters on the given field equal to the value after OData.NormaliseParameter;
                // the item exists when at least one row matches, and a null response counts as
                // absent.
                return await _graphSharePointRequest.SendRequestWithClient(
                string.Format(_getItemWithFilter, _baseUri, _version, groupId, list.Title, identifierField, OData.NormaliseParameter(identifierValue)), graphToken, _HttpMethod.GET);
            });
            var sPItems = result?.DeserializeGroup<Core.Microsoft.Graph.Entities.ListItem>(refreshedToken, _graphSharePointRequest);

            return sPItems != null && sPItems.Any();
        }

        private async Task<Dictionary<string, int>> GetIdMap(MicrosoftApiToken microsoftApiToken, List list)
        {
            // The cache is reused only for the same group and list title; any other list replaces
            // it, so only one list's map is held at a time.
            return await ReauthenticateIfRequired(microsoftApiToken, async () =>
            {
                if (_currentIdMapListTitle != $"{microsoftApiToken.GroupId}/{list.Title}")
                {
                    _currentIdMap = await LoadFullIdMap(microsoftApiToken, list);
                    _currentIdMapListTitle = $"{microsoftApiToken.GroupId}/{list.Title}";
                }
                return _currentIdMap;
            });
        }

        private async Task<Dictionary<string, int>> LoadFullIdMap(MicrosoftApiToken microsoftApiToken, List list)
        {            
            // Keys compare case-insensitively; a later row with an equal key overwrites the
            // earlier row id, and a non-numeric item Id makes int.Parse throw.
            var itemIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            var maxId = -1;
            var count = 0;
            
            var items = await GetAllSPItems(microsoftApiToken, list);
            foreach (var item in items)
            {
                var id = int.Parse(item.Id);
                itemIds[item[list.PrimaryKeyFieldName].ToString()] = id;
                if (id > maxId)
                {
                    maxId = id;
                }
                ++count;
            }
            return itemIds;
        }

        private async Task DeleteKnownItems(MicrosoftApiToken microsoftApiToken, List list, IEnumerable<int> ids)
        {
            // Each row is read before deleting it and skipped if the read returns null; deletes
            // are single requests, not batched.
            foreach (var id in ids)
            {
                var item = await GetItemById(microsoftApiToken, list.Title, id);
                if (item != null)
                {
                    await DeleteItem(microsoftApiToken, list.Title, id);
                }
            }
            // Rows were removed, so the cached map is invalidated.
            _currentIdMapListTitle = null;
        }

        private async Task<Core.Microsoft.Graph.Entities.ListItem> GetItemById(MicrosoftApiToken microsoftApiToken, string title, int id)
        {
            var response = await InvokeGraphOperation(microsoftApiToken, $"{nameof(GetItemById)}({title})",
                async (graphToken, groupId) =>
                await _graphSharePointRequest.SendRequestWithClient(string.Format(_updateItemFields, _baseUri, _version, groupId, title, id), graphToken, _HttpMethod.GET));

            return response?.DeserializeObject<Core.Microsoft.Graph.Entities.ListItem>();
        }

        /// <summary>
        /// Single entry point for Graph requests: the operation receives the current bearer token
        /// and group id, and a 401 failure gets one retry after a token refresh.
        /// </summary>
        protected async Task<IGraphResponse> InvokeGraphOperation(MicrosoftApiToken token, string commandName, Func<SecureString, string, Task<IGraphResponse>> graphOperation)
        {
            return await ReauthenticateIfRequired(token, async () =>
            {
                return await TryInvokeGraphOperation(token, commandName, graphOperation);
            });
        }

        /// <summary>
        /// Runs the action; if it throws an exception tagged with StatusCode 401, the token is
        /// force-refreshed and the action runs once more, and a second failure propagates. Other
        /// exceptions are rethrown unchanged.
        /// </summary>
        protected async Task<T> ReauthenticateIfRequired<T>(MicrosoftApiToken token, Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (Exception ex)
            {
                if (!IsAuthenticationException(ex))
                {
                    throw;
                }
            }

            await token.ForceRefresh();
            return await action();
        }

        protected async Task<IGraphResponse> TryInvokeGraphOperation(MicrosoftApiToken token, string commandName, Func<SecureString, string, Task<IGraphResponse>> graphOperation)
        {
            // The refreshed token object replaces the parameter locally so token and group id come
            // from the same current token.
            token = await token.GetToken();
            var graphToken = token.GraphBearerToken;
            var groupId = token.GroupId;

            // Telemetry wrapping is used only when a telemetry service exists and reports itself
            // enabled; otherwise the operation runs directly.
            if (_telemetryService?.IsEnabled ?? false)
            {
                return await _telemetryService.InvokeGraphOperationWithTelemetry(type: GetType().Name,
                   command: commandName,
                   action: () => { return graphOperation(graphToken, groupId); });
            }

            return await graphOperation(graphToken, groupId);
        }

        /// <summary>
        /// 429 (Too Many Requests) is retried without asking the item callback.
        /// </summary>
        private static readonly int[] _alwaysRetryStatuses = new int[] { 429 };

        private Core.Microsoft.Graph.Entities.Field GetSPColumnType(Core.Microsoft.Graph.Entities.Field newField, Field field)
        {
            // A null DataType is treated as object and therefore becomes a text column; types not
            // listed, such as Int64, also become text.
            switch ((field.DataType ?? typeof(object)).FullName)
            {
                case "System.Int32":
                case "System.UInt32":
                case "System.Int16":
                case "System.UInt16":
                case "System.Byte":
                case "System.SByte":
                case "System.Double":
                case "System.Single":
                case "System.Decimal":
                    {
                        newField.Number = new NumberColumn();
                        return newField;
                    }
                case "System.DateTime":
                    {
                        newField.DateTime = new DateTimeColumn();
                        return newField;
                    }
                case "System.String":
                    {
                        // A MaxLength of 0 or less falls back to 100 characters; lengths of at
                        // least SPDataTypes.TextMaxLength make the column multi-line.
                        newField.Text = new TextColumn
                        {
                            MaxLength = field.MaxLength > 0 ? field.MaxLength : 100,
                            AllowMultipleLines = field.MaxLength >= SPDataTypes.TextMaxLength
                        };
                        return newField;
                    }
                // All other field types set as text
                default:
                    {
                        newField.Text = new TextColumn
                        {
                            MaxLength = field.MaxLength > 0 ? field.MaxLength : 100,
                            AllowMultipleLines = field.MaxLength >= SPDataTypes.TextMaxLength
                        };
                        return newField;
                    }
            }
        }

        private static bool IsAuthenticationException(Exception ex)
        {

            // Only an exception whose Data["StatusCode"] holds HttpStatusCode.Unauthorized counts;
            // a missing or different entry gives false.
            var statusCode = ex.Data["StatusCode"] as HttpStatusCode?;
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
