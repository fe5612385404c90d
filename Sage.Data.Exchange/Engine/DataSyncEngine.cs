/*
 * Implements the DataSync operations the engine runs for a DataSync app service through a
 * connectivity adapter. Sync runs every extractor query, turns the rows into delta results and
 * uploads them. Download fetches verbs from each inbox, applies them through the app service's
 * verb types and uploads the outcomes. Reset and the management, configuration, approvals and file
 * operations are thinner wrappers. Most operations share one shape: build a DataContext per
 * dataset, attach a connectivity context through Connect, do the work, and dispose that context in
 * a finally block. Push mode links the operations: a reset sets it, so the next Sync ignores
 * stored delta states and uploads every row, and a completed push sync sets it back to normal.
 */
namespace Sage.Data.Exchange.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Sage.Data.Exchange.Engine.Workers.Deltas;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// DataSync: uploads an app service's data through a connectivity adapter and applies the verbs it downloads
    /// </summary>
    public class DataSyncEngine : EngineBase
    {
        /// <summary>
        /// Job type of the scheduled refresh tasks that DataSyncAppService builds.
        /// </summary>
        public const string DataRefreshJob = "DataRefresh";

        public DataSyncEngine(DataExchangeCoreEngine coreEngine)
            : base(coreEngine)
        {
        }

        /// <summary>
        /// Uploads the data of every query of the app service's extractor
        /// </summary>
        [EngineOperation(JobType = DataRefreshJob)]
        public Task Sync(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter)
        {
            return ForEachDataset(appService, dataset, connectivityAdapter, async (ds, adapter) =>
            {
                var context = new DataContext(GetServices(adapter), adapter, ds);
                IConnectivityContext connectivity = await Connect(appService, context);
                try
                {
                    var schemas = new Dictionary<string, ObjectSchema>();
                    // The Select is lazy, so the queries run only when Upload groups the results,
                    // after the upload context exists. The schemas dictionary is shared by all
                    // queries of this dataset.
                    await Upload(context, appService.GetExtractor().GetQueries().Select(query => RunQuery(context, query, schemas)));
                    if (context.PushMode == DataSyncPushMode.Push)
                    {
                        // After a full push, the next sync goes back to sending only deltas.
                        SetPushMode(connectivity, context, DataSyncPushMode.Normal);
                    }

                    // A null connectivity context is allowed; the completed fallback task keeps
                    // the await valid.
                    await (connectivity?.Complete() ?? Task.FromResult(false));
                }
                finally
                {
                    connectivity?.Dispose();
                }
            });
        }

        /// <summary>
        /// Applies the pending verbs of every inbox of the app service's verb types, then uploads their results
        /// </summary>
        [EngineOperation]
        public Task Download(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter)
        {
            return ForEachDataset(appService, dataset, connectivityAdapter, async (ds, adapter) =>
            {
                var context = new DataContext(GetServices(adapter), adapter, ds);
                IConnectivityContext connectivity = await Connect(appService, context);
                try
                {
                    var verbTypes = appService.GetVerbWriter().GetVerbTypes().ToList();
                    var results = new List<IResult>();
                    IDataSyncDownloadContext download = Require(await adapter.CreateDownload(context), "downloads");
                    try
                    {
                        // One inbox per distinct Domain.Scope among the verb types that have a
                        // domain, then null for the default inbox. For example, two types in
                        // "Sales"/"Orders" plus one with no domain give ["Sales.Orders", null].
                        var sources = verbTypes.Where(v => v.Domain != null).Select(v => v.Domain + "." + v.Scope).Distinct().ToList();
                        sources.Add(null);
                        foreach (string source in sources)
                        {
                            string verbs = source == null ? await download.DownloadVerbs() : await download.DownloadVerbs(source);
                            // An empty or null response counts as no verbs.
                            foreach (JObject verb in JArray.Parse(string.IsNullOrEmpty(verbs) ? "[]" : verbs))
                            {
                                // A failing verb becomes a failed result, so the verbs after it
                                // still run.
                                results.Add(ApplyVerb(appService, context, verbTypes, verb, source));
                            }
                        }
                    }
                    finally
                    {
                        await Contexts.Dispose(download);
                    }

                    // With no verbs, nothing is uploaded and the connectivity context is not
                    // completed.
                    if (results.Count > 0)
                    {
                        await Upload(context, results);
                        await (connectivity?.Complete() ?? Task.FromResult(false));
                    }
                }
                finally
                {
                    connectivity?.Dispose();
                }
            });
        }

        /// <summary>
        /// Clears the dataset at the connectivity adapter and here; the next sync pushes everything
        /// </summary>
        [EngineOperation]
        public Task Reset(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter)
        {
            return ForEachDataset(appService, dataset, connectivityAdapter, async (ds, adapter) =>
            {
                var context = new DataContext(GetServices(adapter), adapter, ds);
                // Goes straight to a resetting connectivity context, without the persisted push
                // mode or the reset-and-retry that Connect performs.
                IConnectivityContext connectivity = await GetConnectivityContext(context, true);
                try
                {
                    await ResetDataset(appService, context, connectivity);
                }
                finally
                {
                    connectivity?.Dispose();
                }
            });
        }

        [EngineOperation]
        public Task LinkToThisMachine(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter)
        {
            return Manage(appService, dataset, connectivityAdapter, management => management.LinkToThisMachine());
        }

        /// <summary>
        /// Renames the dataset's global identifier to the payload
        /// </summary>
        [EngineOperation]
        public Task UpdateGlobalIdentifier(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter, string payload)
        {
            // Checked before any context is created.
            if (string.IsNullOrEmpty(payload))
            {
                throw new ArgumentException("The new global identifier is required (/payload:<id>).");
            }

            return Manage(appService, dataset, connectivityAdapter, management => management.UpdateGlobalIdentifier(payload));
        }

        [EngineOperation(NoLogSuccess = true, WriteResultToStandardOutput = true)]
        public string GetConfig(IConnectivityAdapter connectivityAdapter)
        {
            // GetConfigProvider throws when no adapter was named or when it has no JSON
            // configuration provider.
            return GetConfigProvider(connectivityAdapter).GetConfig(connectivityAdapter);
        }

        [EngineOperation]
        public void SetConfig(IConnectivityAdapter connectivityAdapter, string payload)
        {
            GetConfigProvider(connectivityAdapter).SetConfig(connectivityAdapter, payload);
        }

        /// <summary>
        /// Whether approvals are enabled for the dataset: "true" or "false"
        /// </summary>
        [EngineOperation(NoLogSuccess = true, WriteResultToStandardOutput = true)]
        public async Task<string> ApprovalsStatus(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter)
        {
            var context = new DataContext(GetServices(connectivityAdapter), connectivityAdapter, RequireDataset(dataset));
            IApprovalsStatusServiceProvider provider = Require(GetServices(connectivityAdapter).GetService<IApprovalsStatusServiceProvider>(), "approvals");
            IConnectivityContext connectivity = await Connect(appService, context);
            try
            {
                // The boolean is serialised as JSON, giving "true" or "false" on standard output.
                return JsonConvert.SerializeObject(await provider.GetApprovalsStatusService(connectivity, context.Dataset).AreApprovalsEnabled());
            }
            finally
            {
                connectivity?.Dispose();
            }
        }

        /// <summary>
        /// The files and folders under the path, as JSON
        /// </summary>
        [EngineOperation(NoLogSuccess = true, WriteResultToStandardOutput = true)]
        public async Task<string> ListFiles(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter, string path)
        {
            // A null path lists from the empty path.
            return JsonConvert.SerializeObject(await WithFiles(dataset, connectivityAdapter, files => files.GetChildren(path ?? string.Empty)));
        }

        /// <summary>
        /// Saves the file name under path to the local target file
        /// </summary>
        [EngineOperation]
        public async Task GetFile(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter, string path, string name, string target)
        {
            byte[] content = await WithFiles(dataset, connectivityAdapter, files => files.GetFile(path ?? string.Empty, name));
            // A null result from the file context means the file was not found, and nothing is
            // written.
            System.IO.File.WriteAllBytes(target, content ?? throw new System.IO.FileNotFoundException("The file was not found.", name));
        }

        private async Task<T> WithFiles<T>(IDataset dataset, IConnectivityAdapter adapter, Func<IFileOperationContext, Task<T>> action)
        {
            // Each call opens its own file context and disposes it in the finally block, even when
            // the action throws.
            IFileOperationContext files = Require(await adapter.CreateFileOperation(RequireDataset(dataset), null), "file operations");
            try
            {
                return await action(files);
            }
            finally
            {
                await Contexts.Dispose(files);
            }
        }

        private Task Manage(DataSyncAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter, Func<IConnectivityManagementContext, Task> action)
        {
            return ForEachDataset(appService, dataset, connectivityAdapter, async (ds, adapter) =>
            {
                var context = new DataContext(GetServices(adapter), adapter, ds);
                // Each dataset gets its own management context, which is disposed even when the
                // action throws.
                IConnectivityManagementContext management = Require(await adapter.CreateConnectivityManagement(context), "connectivity management");
                try
                {
                    await action(management);
                }
                finally
                {
                    await Contexts.Dispose(management);
                }
            });
        }

        private IJsonAdapterConfigurationProvider GetConfigProvider(IConnectivityAdapter adapter)
        {
            return CoreEngine.GetJsonConfigurationProvider(adapter ?? throw new ArgumentException("A connectivity adapter is required (/conn:<id>)."))
                ?? throw new NotSupportedException(string.Format("The connectivity adapter '{0}' has no JSON configuration.", adapter.Id));
        }

        /// <summary>
        /// Attaches the connectivity context to the data context (with the persisted push mode);
        /// when the adapter asks for a reset, resets the dataset and goes on in push mode
        /// </summary>
        private async Task<IConnectivityContext> Connect(DataSyncAppService appService, DataContext context)
        {
            // Starts from the push mode persisted for the dataset, so a push pending from an
            // earlier reset carries over.
            context.PushMode = DataSyncState.GetValue(ObjectStore, context).PushMode;
            try
            {
                return await GetConnectivityContext(context, false);
            }
            catch (RequiresResetException)
            {
                // When the adapter demands a reset, a separate resetting context is used only for
                // the reset and disposed right after it.
                using (IConnectivityContext resetting = await GetConnectivityContext(context, true))
                {
                    await ResetDataset(appService, context, resetting);
                }

                // A normal context is then fetched again, and push mode is forced so that this run
                // uploads everything.
                IConnectivityContext connectivity = await GetConnectivityContext(context, false);
                context.PushMode = DataSyncPushMode.Push;
                return connectivity;
            }
        }

        private static async Task<IConnectivityContext> GetConnectivityContext(DataContext context, bool isResetting)
        {
            // Adapters that don't provide connectivity contexts leave whatever is already on the
            // data context, which may be null.
            if (context.ConnectivityAdapter is IConnectivityContextProvider provider)
            {
                context.ConnectivityContext = await provider.GetConnectivityContext(context, isResetting);
            }

            return context.ConnectivityContext;
        }

        private async Task ResetDataset(DataSyncAppService appService, DataContext context, IConnectivityContext connectivity)
        {
            // The adapter clears its side first. Then the local object and id caches are emptied
            // and each query's delta state is cleared, so the next run has no high-water mark.
            await context.ConnectivityAdapter.Reset(context, ResetType.Dataset);
            CoreEngine.GetService<IObjectCache>()?.DeleteObjects(context);
            CoreEngine.GetService<IIdCache>()?.RemoveAll(context);
            foreach (IDataQuery query in appService.GetExtractor().GetQueries())
            {
                ProcessDeltasWorker.SetDeltaState(ObjectStore, QueryContext(context, query), null);
            }

            // Marks the dataset as needing a full push.
            SetPushMode(connectivity, context, DataSyncPushMode.Push);
        }

        private void SetPushMode(IConnectivityContext connectivity, DataContext context, DataSyncPushMode pushMode)
        {
            // With a connectivity context, the push mode is handed to it; without one, it is
            // persisted in the object store as a DataSyncState.
            if (connectivity != null)
            {
                connectivity.SetPushMode(context.ConnectivityAdapter, context.Dataset, pushMode);
            }
            else
            {
                new DataSyncState { PushMode = pushMode }.SetValue(ObjectStore, context);
            }
        }

        /// <summary>
        /// Sends the results through one upload context, those of one schema together, and completes it
        /// </summary>
        private static async Task Upload(DataContext context, IEnumerable<IResult> results)
        {
            IDataSyncUploadContext upload = Require(await context.ConnectivityAdapter.CreateUpload(context), "uploads");
            try
            {
                // Results with the same schema go in one call, which is why RunQuery shares one
                // schema instance per resource. A result that is not an IDataQueryResult, or has
                // no schema, is its own key and is sent alone.
                foreach (IGrouping<object, IResult> group in results.GroupBy(result => (object)(result as IDataQueryResult)?.Schema ?? result))
                {
                    await upload.UploadResults(group.ToList());
                }

                // Complete runs only after every group has been sent; disposal follows even if a
                // send fails.
                await upload.Complete();
            }
            finally
            {
                await Contexts.Dispose(upload);
            }
        }

        private static DataContext QueryContext(DataContext context, IDataQuery query)
        {
            // Copies the push mode and the connectivity context into a per-query context; the
            // security category is not carried over.
            return new DataContext(context.ServiceProvider, context.ConnectivityAdapter, context.Dataset, query, context.PushMode)
            {
                ConnectivityContext = context.ConnectivityContext
            };
        }

        /// <summary>
        /// Runs the query from its delta state (none when pushing) and splits its rows against the object cache;
        /// the results of one resource share the schema instance of the first (kept in schemas by name and category)
        /// </summary>
        private IResult RunQuery(DataContext context, IDataQuery query, Dictionary<string, ObjectSchema> schemas)
        {
            DataContext queryContext = QueryContext(context, query);
            bool push = context.PushMode == DataSyncPushMode.Push;
            // In push mode the stored delta state is ignored, so the query starts from an empty
            // state.
            QueryDeltaState state = (push ? null : ProcessDeltasWorker.GetDeltaState(ObjectStore, queryContext)) ?? new QueryDeltaState();
            // Captured before the query runs, so rows changed while it runs fall after the new
            // mark and are read again next time.
            DateTime started = DateTime.Now;
            ObjectSchema schema;
            var rows = new JArray();
            using (IDataReader reader = query.Run(queryContext, state))
            {
                schema = reader.Schema;
                while (reader.Read())
                {
                    object[] values = reader.GetValues();
                    var row = new JObject();
                    for (int i = 0; i < schema.Properties.Length; i++)
                    {
                        // Values are matched to schema properties by position; a null value
                        // becomes a JSON null.
                        row[schema.Properties[i].Name] = values[i] == null ? JValue.CreateNull() : JToken.FromObject(values[i]);
                    }

                    rows.Add(row);
                }
            }

            // Uses the round-trip "o" format, which QueryDeltaState.GetValue reads back with
            // RoundtripKind.
            state.Value = started.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            // An existing type name is kept; a new state is marked as DateTime.
            state.TypeValue = state.TypeValue ?? typeof(DateTime).FullName;
            var worker = new ProcessDeltasWorker(CoreEngine, queryContext, query, state);
            // For example, schema "Customer" in category "Sales" gives "Customer.Sales"; without a
            // category it gives "Customer.".
            string resource = schema.Name + "." + schema.SecurityCategory?.Name;
            if (!schemas.TryGetValue(resource, out ObjectSchema shared))
            {
                // The first schema seen for a resource becomes the shared instance for later
                // queries of that resource.
                schemas[resource] = shared = schema;
            }

            // The worker splits the rows using this query's own schema, while the result carries
            // the shared one so that Upload groups them together.
            return new DataQueryResult(shared, worker.Process(schema, rows, push), worker);
        }

        /// <summary>
        /// Applies one downloaded verb through the verb type of its name; a failure goes into the result
        /// </summary>
        private VerbResult ApplyVerb(DataSyncAppService appService, DataContext context, List<IVerbType> verbTypes, JObject verb, string source)
        {
            string name = (string)verb["verb"];
            // A verb without a location takes the inbox it came from.
            string location = (string)verb["location"] ?? source;
            // "Sales.Orders" gives domain "Sales" and scope "Orders"; no location gives neither.
            string[] parts = location?.Split('.') ?? new string[0];
            JToken payload = verb["payload"];
            // An unparseable id becomes Guid.Empty, and a created value that is not a JSON date
            // becomes DateTime.MinValue.
            var result = new VerbResult
            {
                VerbId = Guid.TryParse((string)verb["id"], out Guid id) ? id : Guid.Empty,
                Schema = new ObjectSchema { Name = name, Domain = parts.FirstOrDefault(), Scope = parts.Skip(1).FirstOrDefault() },
                VerbJsonObject = payload?.ToString(Formatting.None),
                ClientId = (string)verb["clientId"],
                Location = location,
                VerbSource = source,
                VerbEnvelope = new VerbEnvelope
                {
                    UserId = (string)verb["userId"],
                    ExtensionProperties = verb["extensionProperties"] as JObject,
                    Hash = (string)verb["hash"],
                    Verb = name,
                    Created = verb["created"]?.Type == JTokenType.Date ? (DateTime)verb["created"] : DateTime.MinValue
                }
            };
            try
            {
                // Verb names match case-insensitively; an unknown name throws into the catch below
                // and yields a failed result.
                IVerbType verbType = verbTypes.FirstOrDefault(v => string.Equals(v.Verb, name, StringComparison.OrdinalIgnoreCase))
                    ?? throw new NotSupportedException(string.Format("The verb '{0}' is not supported.", name));
                // A service list over the context's provider adds a file resource service for this
                // verb only.
                var services = new ServiceList(context.ServiceProvider);
                services.RegisterService<IFileResourceServiceWithDownload, FileResourceService>(new FileResourceService(context.ConnectivityAdapter));
                var verbContext = new VerbDataContext(services, context.ConnectivityAdapter, context.Dataset, null, context.PushMode)
                {
                    ConnectivityContext = context.ConnectivityContext
                };
                // A string payload is parsed as JSON text, an object is used as is, and anything
                // else becomes an empty object.
                verbType.Apply(verbContext, payload?.Type == JTokenType.String ? JObject.Parse((string)payload) : payload as JObject ?? new JObject());
                result.State = VerbState.Succeeded;
                // Guid.Empty means nothing was created and is reported as null.
                result.CreatedObjectId = verbContext.LastCreatedId == Guid.Empty ? null : (object)verbContext.LastCreatedId;
            }
            catch (Exception ex)
            {
                // The error is recorded in the result and logged, not rethrown.
                result.State = VerbState.Failed;
                result.Messages.Add(new NotificationMessage { Message = ex.Message });
                WriteLog(appService, context.Dataset, context.ConnectivityAdapter, nameof(EngineType.DataSync), nameof(Download),
                    string.Format("Verb '{0}' ({1}) failed: {2}", name, result.VerbId, ex.Message), LogSeverity.Error);
            }

            return result;
        }
    }
}
