namespace Sage.Data.Exchange.Engine.Workers.Deltas
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    /// <summary>
    /// The rows of a query split against the object cache
    /// </summary>
    public class ProcessDeltasResult
    {
        /// <summary>
        /// Rows not uploaded before
        /// </summary>
        public JArray NewArray { get; } = new JArray();

        /// <summary>
        /// Rows changed since their last upload, and rows deleted at source (truthy "isDeleted")
        /// </summary>
        public JArray ExistingArray { get; } = new JArray();
    }

    /// <summary>
    /// Compares a query's rows with the last uploaded version of each (the object cache of the
    /// services) and keeps the new snapshot until <see cref="SaveState"/> commits it
    /// </summary>
    public class ProcessDeltasWorker
    {
        private const string IsDeletedProperty = "isDeleted";
        private readonly IServiceProvider _serviceProvider;
        private readonly DataContext _context;
        private readonly QueryDeltaState _deltaState;
        private readonly Dictionary<string, string> _changed = new Dictionary<string, string>();
        private readonly List<string> _removed = new List<string>();
        private bool _replaceAll;

        /// <param name="deltaState">The query's delta state to save with the snapshot, or null</param>
        public ProcessDeltasWorker(IServiceProvider serviceProvider, DataContext context, IDataQuery query, QueryDeltaState deltaState)
        {
            _serviceProvider = serviceProvider;
            _context = new DataContext(context.ServiceProvider, context.ConnectivityAdapter, context.Dataset, query ?? context.Query, context.PushMode, context.SecurityCategory);
            _deltaState = deltaState;
        }

        private ObjectCache Cache => _serviceProvider?.GetService<IObjectCache>() as ObjectCache;

        /// <param name="ignoreCache">true to treat every row as new (a push), replacing the snapshot</param>
        public ProcessDeltasResult Process(ObjectSchema schema, JArray items, bool ignoreCache)
        {
            _replaceAll = ignoreCache;
            var cached = ignoreCache ? new Dictionary<string, string>() : Cache?.GetObjects(_context) ?? new Dictionary<string, string>();
            var result = new ProcessDeltasResult();
            foreach (JObject item in items)
            {
                string json = item.ToString(Formatting.None);
                string key = schema.Key == null ? json : item[schema.Key.Name]?.ToString() ?? json;
                bool known = cached.TryGetValue(key, out string before);
                if (IsTruthy(item[IsDeletedProperty]))
                {
                    if (known)
                    {
                        result.ExistingArray.Add(item);
                        _removed.Add(key);
                    }
                }
                else if (!known)
                {
                    result.NewArray.Add(item);
                    _changed[key] = json;
                }
                else if (before != json)
                {
                    result.ExistingArray.Add(item);
                    _changed[key] = json;
                }
            }

            return result;
        }

        /// <summary>
        /// Commits the processed rows to the object cache, and the delta state to the object store
        /// </summary>
        public void SaveState()
        {
            var cache = Cache;
            if (cache != null)
            {
                if (_replaceAll)
                {
                    cache.DeleteObjects(_context);
                }

                cache.SetObjects(_context, _changed, _removed);
            }

            if (_deltaState != null)
            {
                SetDeltaState(_serviceProvider.GetService<IObjectStore>(), _context, _deltaState);
            }
        }

        /// <summary>
        /// The saved delta state of the context's query, or null
        /// </summary>
        public static QueryDeltaState GetDeltaState(IObjectStore store, DataContext context)
        {
            return store.TryGetValue(context.Dataset.Identifier, GetDeltaKey(context), out QueryDeltaState state) ? state : null;
        }

        public static void SetDeltaState(IObjectStore store, DataContext context, QueryDeltaState state)
        {
            store.SetValue(context.Dataset.Identifier, GetDeltaKey(context), state);
        }

        private static string GetDeltaKey(DataContext context)
        {
            return $"{context.ConnectivityAdapter.Id}#{context.Dataset.Identifier}#delta#{context.Query.Name}";
        }

        private static bool IsTruthy(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return false;
            }

            string value = token.ToString();
            return bool.TryParse(value, out bool flag) ? flag : long.TryParse(value, out long number) && number != 0;
        }
    }
}
