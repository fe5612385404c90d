namespace Sage.Data.Exchange.Model
{
    using System;
    using System.IO;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// A handle on the engine's SQLite file: the log, the object store and the caches.
    /// Each call opens its own connection, so several handles on one file work at once.
    /// </summary>
    public class SQLiteStorage : IDbStorage
    {
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Log (Id INTEGER PRIMARY KEY AUTOINCREMENT, Time TEXT NOT NULL, Severity TEXT, AppAdapter TEXT, ConnectivityAdapter TEXT, Dataset TEXT, EngineType TEXT, Operation TEXT, Message TEXT, StackTrace TEXT, ApplicationCode TEXT, DurationMs REAL);" +
            "CREATE TABLE IF NOT EXISTS ObjectStore (Domain TEXT NOT NULL, Key TEXT NOT NULL, Value TEXT, PRIMARY KEY (Domain, Key));" +
            "CREATE TABLE IF NOT EXISTS ObjectCache (Cache TEXT NOT NULL, Adapter TEXT NOT NULL, Dataset TEXT NOT NULL, Query TEXT NOT NULL, Category TEXT NOT NULL, ObjectKey TEXT NOT NULL, Value TEXT, PRIMARY KEY (Cache, Adapter, Dataset, Query, Category, ObjectKey));" +
            "CREATE TABLE IF NOT EXISTS IdCache (Cache TEXT NOT NULL, Adapter TEXT NOT NULL, Dataset TEXT NOT NULL, Query TEXT NOT NULL, Category TEXT NOT NULL, ObjectId TEXT NOT NULL, PRIMARY KEY (Cache, Adapter, Dataset, Query, Category, ObjectId));";

        private static string _currentPath;

        static SQLiteStorage()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        private SQLiteStorage(string databasePath)
        {
            DatabasePath = databasePath;
            Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
            using (var connection = OpenConnection())
            {
                Execute(connection, Schema);
            }
        }

        /// <summary>
        /// The file used when no path is given and none was given before in this process
        /// </summary>
        public static string DefaultDatabasePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Sage", "Data Exchange", "DataExchange.db");

        public string DatabasePath { get; }

        /// <summary>
        /// Opens a handle on the given file; without a path, on the file last opened in this
        /// process, or else on <see cref="DefaultDatabasePath"/>
        /// </summary>
        public static SQLiteStorage GetNewInstance(string databasePath = null)
        {
            string path = Path.GetFullPath(databasePath ?? _currentPath ?? DefaultDatabasePath);
            var storage = new SQLiteStorage(path);
            _currentPath = path;
            return storage;
        }

        internal SqliteConnection OpenConnection()
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePath, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs SQL with positional parameters $p0, $p1, …
        /// </summary>
        internal static int Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = CreateCommand(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        internal static SqliteCommand CreateCommand(SqliteConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            }

            return command;
        }
    }
}
