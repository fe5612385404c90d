/*
 * Persists the engine's state in SQLite tables through SQLiteStorage, opening a new connection on
 * every call. SQLiteObjectStore keeps JSON values under a domain and key, and DataSyncState uses
 * it to keep a push mode per adapter and dataset. ContextCache builds the SQL for its cache tables
 * from a table name and an item column name. It keys every row by cache name plus the adapter,
 * dataset, security category and query of a DataContext, and ObjectCache and IdCache supply those
 * names. IdCache.GetUntouched reads both tables, so the two caches only line up when they share a
 * cache name.
 */
namespace Sage.Data.Exchange.Engine
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Data.Sqlite;
    using Newtonsoft.Json;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// The object store over the storage's ObjectStore table, values kept as JSON
    /// </summary>
    public class SQLiteObjectStore : IObjectStore
    {
        private readonly SQLiteStorage _storage;

        public SQLiteObjectStore(SQLiteStorage storage)
        {
            _storage = storage;
        }

        public bool TryGetValue<T>(string domain, string key, out T value)
        {
            using (var connection = _storage.OpenConnection())
            using (var command = SQLiteStorage.CreateCommand(connection, "SELECT Value FROM ObjectStore WHERE Domain = $p0 AND Key = $p1", domain, key))
            {
                // ExecuteScalar yields null when no row matches, so a missing key returns false
                // with value set to default(T). A found row is deserialized as T.
                string json = command.ExecuteScalar() as string;
                value = json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
                return json != null;
            }
        }

        public void SetValue<T>(string domain, string key, T value)
        {
            using (var connection = _storage.OpenConnection())
            {
                // A null value deletes the row instead of storing JSON null, so a key set to null
                // here is afterwards reported as missing by TryGetValue.
                if (value == null)
                {
                    SQLiteStorage.Execute(connection, "DELETE FROM ObjectStore WHERE Domain = $p0 AND Key = $p1", domain, key);
                }
                else
                {
                    SQLiteStorage.Execute(connection, "INSERT OR REPLACE INTO ObjectStore (Domain, Key, Value) VALUES ($p0, $p1, $p2)", domain, key, JsonConvert.SerializeObject(value));
                }
            }
        }
    }

    /// <summary>
    /// Rows of a cache table keyed by cache name and the data context (adapter, dataset, query, category)
    /// </summary>
    public abstract class ContextCache
    {
        private readonly string _table;
        private readonly string _itemColumn;

        protected ContextCache(SQLiteStorage storage, string cacheName, string table, string itemColumn)
        {
            Storage = storage;
            CacheName = cacheName;
            _table = table;
            _itemColumn = itemColumn;
        }

        protected SQLiteStorage Storage { get; }

        protected string CacheName { get; }

        /// <summary>
        /// Deletes the rows of the context's query, or of all its queries when withQuery is false
        /// </summary>
        protected void Delete(DataContext context, bool withQuery, IEnumerable<string> items = null)
        {
            using (var connection = Storage.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // Key supplies $p0 to $p4 and the item is appended as $p5, so every statement
                // binds six values even when the query or item clause is left out.
                string sql = $"DELETE FROM {_table} WHERE Cache = $p0 AND Adapter = $p1 AND Dataset = $p2 AND Category = $p3" +
                    (withQuery ? " AND Query = $p4" : string.Empty) +
                    (items != null ? $" AND {_itemColumn} = $p5" : string.Empty);
                // With items null the loop runs once with a null item and no item clause, deleting
                // every matching row. An empty items sequence runs no statement and deletes
                // nothing. All deletes share one transaction.
                foreach (string item in items ?? new string[] { null })
                {
                    SQLiteStorage.Execute(connection, sql, Key(context).Concat(new object[] { item }).ToArray());
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// The (item, value) rows of the context's query
        /// </summary>
        protected List<KeyValuePair<string, string>> Select(DataContext context, string valueColumn = "NULL")
        {
            using (var connection = Storage.OpenConnection())
            using (var command = SQLiteStorage.CreateCommand(connection,
                $"SELECT {_itemColumn}, {valueColumn} FROM {_table} WHERE Cache = $p0 AND Adapter = $p1 AND Dataset = $p2 AND Category = $p3 AND Query = $p4", Key(context)))
            using (var reader = command.ExecuteReader())
            {
                var result = new List<KeyValuePair<string, string>>();
                while (reader.Read())
                {
                    // The item column is read as non-null. With the default valueColumn, the
                    // literal NULL, every value comes back null, so such callers get items only.
                    result.Add(new KeyValuePair<string, string>(reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
                }

                return result;
            }
        }

        /// <summary>
        /// Inserts or replaces rows (item, value) under the context's query
        /// </summary>
        protected void Upsert(DataContext context, IEnumerable<KeyValuePair<string, string>> rows, string valueColumn = null)
        {
            using (var connection = Storage.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // With valueColumn null only the item column is written as $p5, though each row
                // still binds its Value as a seventh parameter. IdCache takes this path with null
                // values.
                string sql = $"INSERT OR REPLACE INTO {_table} (Cache, Adapter, Dataset, Category, Query, {_itemColumn}{(valueColumn == null ? string.Empty : ", " + valueColumn)}) " +
                    $"VALUES ($p0, $p1, $p2, $p3, $p4, $p5{(valueColumn == null ? string.Empty : ", $p6")})";
                foreach (var row in rows)
                {
                    SQLiteStorage.Execute(connection, sql, Key(context).Concat(new object[] { row.Key, row.Value }).ToArray());
                }

                transaction.Commit();
            }
        }

        private object[] Key(DataContext context)
        {
            // Missing parts become empty strings and a missing security category uses the default
            // one. For example, adapter a1, dataset d1, no category and no query give CacheName,
            // a1, d1, the default category's name and an empty string.
            return new object[]
            {
                CacheName,
                context.ConnectivityAdapter?.Id ?? string.Empty,
                context.Dataset?.Identifier ?? string.Empty,
                (context.SecurityCategory ?? SecurityCategory.Default).Name,
                context.Query?.Name ?? string.Empty
            };
        }
    }

    /// <summary>
    /// The last uploaded JSON of each row, by row key
    /// </summary>
    public class ObjectCache : ContextCache, IObjectCache
    {
        public ObjectCache(SQLiteStorage storage, string cacheName)
            : base(storage, cacheName, "ObjectCache", "ObjectKey")
        {
        }

        public void DeleteObjects(DataContext context)
        {
            // With a query set, only that query's rows are deleted. Without one, rows of every
            // query under the same adapter, dataset and category are deleted.
            Delete(context, context.Query != null);
        }

        internal Dictionary<string, string> GetObjects(DataContext context)
        {
            return Select(context, "Value").ToDictionary(p => p.Key, p => p.Value);
        }

        internal void SetObjects(DataContext context, IEnumerable<KeyValuePair<string, string>> objects, IEnumerable<string> removed)
        {
            Upsert(context, objects, "Value");
            if (removed.Any())
            {
                Delete(context, true, removed);
            }
        }
    }

    /// <summary>
    /// The ids uploaded so far
    /// </summary>
    public class IdCache : ContextCache, IIdCache
    {
        public IdCache(SQLiteStorage storage, string cacheName)
            : base(storage, cacheName, "IdCache", "ObjectId")
        {
        }

        public void MarkAsTouched(DataContext context, IEnumerable<string> ids)
        {
            Upsert(context, ids.Select(id => new KeyValuePair<string, string>(id, null)));
        }

        public bool HasState(DataContext context)
        {
            return Select(context).Any();
        }

        /// <summary>
        /// The ids not touched whose rows the object cache of the same name no longer holds (deleted at source)
        /// </summary>
        public IEnumerable<string> GetUntouched(DataContext context, IEnumerable<string> touched)
        {
            // For example, with ids 1, 2 and 3 cached, 1 touched and 2 still in the object cache,
            // only 3 is returned. ToList runs both queries at call time.
            return Select(context).Select(p => p.Key).Except(touched).Except(new ObjectCache(Storage, CacheName).GetObjects(context).Keys).ToList();
        }

        public void Remove(DataContext context, IEnumerable<string> ids)
        {
            // An empty ids list deletes nothing, since Delete drops the item clause only when
            // items is null.
            Delete(context, true, ids.ToList());
        }

        public void RemoveQuery(DataContext context)
        {
            Delete(context, true);
        }

        public void RemoveAll(DataContext context)
        {
            // Passes withQuery false, so the context's query is ignored and the ids of all its
            // queries are removed.
            Delete(context, false);
        }
    }

    /// <summary>
    /// The persisted push mode of an adapter and dataset
    /// </summary>
    public class DataSyncState
    {
        public DataSyncPushMode PushMode { get; set; }

        public static DataSyncState GetValue(IObjectStore store, DataContext context)
        {
            // The dataset identifier is the store domain. A missing or null stored value yields a
            // fresh state with the default push mode. Dataset and adapter must both be set, since
            // both are dereferenced here and in GetKey.
            return store.TryGetValue(context.Dataset.Identifier, GetKey(context), out DataSyncState state) && state != null ? state : new DataSyncState();
        }

        public void SetValue(IObjectStore store, DataContext context)
        {
            store.SetValue(context.Dataset.Identifier, GetKey(context), this);
        }

        private static string GetKey(DataContext context)
        {
            // For adapter a1 and dataset d1 the key is a1#d1#datasyncstate.
            return $"{context.ConnectivityAdapter.Id}#{context.Dataset.Identifier}#datasyncstate";
        }
    }
}
