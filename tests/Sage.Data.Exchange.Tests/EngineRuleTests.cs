/*
 * Checks the pieces behind the client one at a time. It parses switches into
 * EngineCommandLineArgs, finds and awaits engine operations with InternalEngineInvoker, and builds
 * their argument values with InternalEngineParameterFactory. It also looks up engines and
 * connectivity adapters in the core engine. The later tests exercise storage: the SQLite object
 * store, the database log writer, the id and object caches, and the delta worker that sorts rows
 * into new and existing ones and saves query state. Each test clears World and gets a core engine
 * over a new database path, disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Client;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Engine.Workers.Deltas;
using Sage.Data.Exchange.Model;
using Xunit;

namespace Sage.Data.Exchange.Tests
{
    public class EngineRuleTests : IDisposable
    {
        private readonly SQLiteStorage _storage = SQLiteStorage.GetNewInstance(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "engine.db"));
        private readonly DataExchangeCoreEngine _core;

        public EngineRuleTests()
        {
            World.Clear();
            _core = new DataExchangeCoreEngine(new DataExchangeRealServiceProvider(_storage));
        }

        public void Dispose() => _core.Dispose();

        [Theory]
        [InlineData("DataSync", "An engine type and an operation are required.")]
        [InlineData("DataSync Sync /bogus:1", "Unknown switch '/bogus:1'.")]
        [InlineData("DataSync Sync /dataset", "The switch '/dataset' needs a value.")]
        [InlineData("DataSync Sync /listener:soon", "'soon' is not a number of milliseconds.")]
        public void BadCommandLinesAreRefused(string commandLine, string message)
        {
            // The command line is split on single spaces, so no value here can contain one. Each
            // error message must be followed by a newline and the usage text.
            var ex = Assert.Throws<ArgumentException>(() => new EngineCommandLineArgs(commandLine.Split(' ')));
            Assert.StartsWith(message + Environment.NewLine + "Usage:", ex.Message);
        }

        [Fact]
        public void CommandLineSwitchesAreRead()
        {
            string parameters = Path.Combine(Path.GetDirectoryName(_storage.DatabasePath), "p.yml");
            // A comment line, a quoted value and an unquoted one; the test reads the path back
            // under "PATH" with its quotes removed.
            File.WriteAllLines(parameters, new[] { "# job", "path: \"in/box\"", "name: a.pdf" });

            var args = new EngineCommandLineArgs(new[]
            {
                "DataSync", "Sync", "/createShadowCopy:true", "/suppressShadowCopy:true", "/logs:console,nodb", "/dataset:ds1", "/path:x.db",
                "/conn:c1", "/app:TestApp", "/job:j1,DataRefresh", "/listener:100,2000", "/project:p", "/parameters:" + parameters
            });

            // "/job:j1,DataRefresh" gives JobType DataRefresh, and "/listener:100,2000" gives
            // interval 100 and wait 2000.
            Assert.Equal(new object[] { "DataSync", "Sync", "ds1", "x.db", "c1", "TestApp", "DataRefresh", 100, 2000 },
                new object[] { args.EngineType, args.Operation, args.Dataset, args.DatabasePath, args.ConnectivityAdapter, args.AppAdapter, args.JobType, args.ListenerInterval, args.ListenerWait });
            Assert.Equal(new[] { "console", "nodb" }, args.Logs);
            Assert.Equal("in/box", args.Parameters["PATH"]);
            // With these switches, the child monitor is expected to want to launch a monitored
            // child.
            Assert.True(new ChildMonitor(new string[0], args).ShouldLaunchMonitoredChild);
        }

        /// <summary>
        /// Has one method marked EngineOperation and one plain public method; only the marked one
        /// may count as an operation.
        /// </summary>
        public class SampleEngine : IEngine
        {
            [EngineOperation(NoLogSuccess = true, WriteResultToStandardOutput = true, JobType = "X")]
            public async Task<string> Echo(string text, int count = 2)
            {
                await Task.Yield();
                return string.Concat(Enumerable.Repeat(text, count));
            }

            public void Hidden()
            {
            }
        }

        [Fact]
        public void InvokerFindsOperationIgnoringCaseAndWaitsForIt()
        {
            // "ECHO" must find Echo, so the name lookup ignores case.
            var invoker = new InternalEngineInvoker(new SampleEngine(), "ECHO");

            // Parameters come in declaration order, each with its CLR type.
            Assert.Equal(new[] { "text:String", "count:Int32" }, invoker.Parameters.Select(p => p.Name + ":" + p.Type.Name));
            Assert.True(invoker.NoLogSuccess && invoker.WriteResultToStandardOutput && invoker.JobType == "X");
            // count is not supplied, so its default of 2 applies: "ab" repeated twice gives
            // "abab".
            Assert.Equal("abab", invoker.Invoke(new Dictionary<string, object> { ["text"] = "ab" }));
        }

        [Theory]
        [InlineData("Hidden")]
        [InlineData("Missing")]
        public void InvokerRefusesMethodsThatAreNoOperations(string operation)
        {
            // Hidden is public but lacks EngineOperation, so it gets the same message as a method
            // that does not exist.
            Assert.Equal($"Operation '{operation}' was not found.", Assert.Throws<ArgumentException>(() => new InternalEngineInvoker(new SampleEngine(), operation)).Message);
        }

        /// <summary>
        /// Builds a value for each parameter of DataSync's Sync from a command line, keyed by
        /// parameter name, as the client would.
        /// </summary>
        private Dictionary<string, object> CreateValues(string commandLine)
        {
            var invoker = new InternalEngineInvoker(_core.GetInitialisedEngine("DataSync"), "Sync");
            var factory = new InternalEngineParameterFactory(_core, new EngineCommandLineArgs(commandLine.Split(' ')));
            return invoker.Parameters.ToDictionary(p => p.Name, p => factory.CreateParameterValue(p, invoker.Parameters, invoker.JobType));
        }

        [Fact]
        public void FactoryGivesAppServiceDatasetAndItsAdapter()
        {
            // DS1 must resolve to dataset ds1, so the dataset match ignores case. The adapter
            // comes from the app service's choice for that dataset and already has its services.
            var values = CreateValues("DataSync Sync /app:TestApp /dataset:DS1 /job:j1,DataRefresh");

            Assert.IsType<TestDataSyncAppService>(values["appService"]);
            Assert.Equal("ds1", ((IDataset)values["dataset"]).Identifier);
            Assert.True(((TestConnectivityAdapter)values["connectivityAdapter"]).HasServices);
        }

        [Theory]
        [InlineData("/app:TestApp /dataset:zz", "Dataset 'zz' was not found.")]
        [InlineData("/job:j1,Backup", "The job type 'Backup' does not run this operation.")]
        [InlineData("/app:Other", "No app service of type 'DataSyncAppService' was found for 'Other'.")]
        [InlineData("/app:TestApp /conn:Other", "Connectivity adapter 'Other' was not found.")]
        public void FactoryRefusesWhatIsNotThere(string option, string message)
        {
            // Each missing or mismatched item must give an ArgumentException with exactly this
            // message.
            Assert.Equal(message, Assert.Throws<ArgumentException>(() => CreateValues("DataSync Sync " + option)).Message);
        }

        [Theory]
        [InlineData("datasync", typeof(DataSyncEngine))]
        [InlineData("Backup", typeof(BackupEngine))]
        [InlineData("Publish", null)]
        [InlineData("Nope", null)]
        public void EnginesAreFoundByType(string engineType, Type expected)
        {
            // Lookup ignores case. Unknown or unavailable types give null instead of throwing.
            Assert.Equal(expected, _core.GetInitialisedEngine(engineType)?.GetType());
        }

        [Fact]
        public void AdaptersAreFoundByIdInitialisedAndDisposed()
        {
            // A lowercase id must return the same cached instance as the exact id.
            var adapter = (TestConnectivityAdapter)_core.GetInitializedConnectivityAdapter("test.adapter");

            Assert.Same(adapter, _core.GetInitializedConnectivityAdapter(TestConnectivityAdapter.AdapterId));
            Assert.Same(_core, adapter.GetService<DataExchangeCoreEngine>());
            Assert.IsType<SQLiteObjectStore>(adapter.GetService<IObjectStore>());
            Assert.Throws<ArgumentException>(() => _core.GetInitializedConnectivityAdapter("No.Such.Adapter"));
            _core.Dispose();
            // The failed lookup records nothing. The second lookup does not initialise again, and
            // disposing the core disposes the adapter.
            Assert.Equal(new[] { "init", "initAsync", "dispose" }, World.Events);
        }

        [Fact]
        public void ObjectStoreKeepsValuesAcrossHandlesAndNullDeletes()
        {
            var first = new SQLiteObjectStore(_storage);
            // A second storage instance over the same file, so the value must travel through the
            // database.
            var second = new SQLiteObjectStore(SQLiteStorage.GetNewInstance(_storage.DatabasePath));

            first.SetValue("d", "k", new List<string> { "x" });
            Assert.True(second.TryGetValue("d", "k", out List<string> value) && value.Single() == "x");
            // Storing null deletes the key, so TryGetValue then returns false.
            second.SetValue<List<string>>("d", "k", null);
            Assert.False(first.TryGetValue("d", "k", out value));
        }

        [Fact]
        public void LogRowsFromSeveralHandlesAllLand()
        {
            new DbLogWriter(null, _storage).Write(new LogEntry { Operation = "One", Severity = LogSeverity.Info });
            // The test expects a row written through storage made with a null path to land in this
            // test's database too. Severity Error and a 2-second Duration are stored as 'Error'
            // and DurationMs 2000.
            new DbLogWriter(null, SQLiteStorage.GetNewInstance(null)).Write(new LogEntry { Operation = "Two", Severity = LogSeverity.Error, Duration = TimeSpan.FromSeconds(2) });

            // LogSeverity.Info is stored as 'Information'.
            Assert.Equal(1, ClientTests.CountLog(_storage.DatabasePath, "Operation = 'One' AND Severity = 'Information'"));
            Assert.Equal(1, ClientTests.CountLog(_storage.DatabasePath, "Operation = 'Two' AND Severity = 'Error' AND DurationMs = 2000"));
        }

        [Fact]
        public void IdCacheFindsUntouchedIdsByQuery()
        {
            var cache = new IdCache(_storage, "SharePoint");
            var adapter = _core.GetInitializedConnectivityAdapter(TestConnectivityAdapter.AdapterId);
            var dataset = new Common.Dataset("ds1", "n", null, null, null, false);
            var customers = new DataContext(null, adapter, dataset, new CustomerQuery());
            // This context has no query; RemoveAll through it clears state kept under the
            // customers query as well.
            var all = new DataContext(null, adapter, dataset);

            Assert.False(cache.HasState(customers));
            // Ids 1 to 4 are touched, then 3 is removed. Id 4 gets an object in ObjectCache, and 1
            // is passed as touched. So only "2" is expected as untouched.
            cache.MarkAsTouched(customers, new[] { "1", "2", "3", "4" });
            cache.Remove(customers, new[] { "3" });
            new ObjectCache(_storage, "SharePoint").SetObjects(customers, new Dictionary<string, string> { ["4"] = "{}" }, new string[0]);
            Assert.Equal(new[] { "2" }, cache.GetUntouched(customers, new[] { "1" }));
            cache.RemoveAll(all);
            Assert.False(cache.HasState(customers));
        }

        private static JArray Rows(string json) => JArray.Parse(json);

        [Fact]
        public void DeltasSplitNewChangedAndDeletedRowsAndSaveOnlyWhenAsked()
        {
            var adapter = _core.GetInitializedConnectivityAdapter(TestConnectivityAdapter.AdapterId);
            var context = new DataContext(null, adapter, new Common.Dataset("ds1", "n", null, null, null, false));
            var query = new CustomerQuery();
            // Only the schema is used; ListReader's constructor does not touch its null row list.
            var schema = new ListReader(null).Schema;
            var state = new QueryDeltaState { Value = "2020-01-01T00:00:00", TypeValue = "System.DateTime" };

            var first = new ProcessDeltasWorker(_core, context, query, state);
            // No state is saved yet, so all three rows are new.
            Assert.Equal(3, first.Process(schema, Rows("[{id:'1',name:'a'},{id:'2',name:'b'},{id:'5',name:'e'}]"), false).NewArray.Count);
            // Process alone stores nothing; the state appears only after SaveState.
            Assert.Null(ProcessDeltasWorker.GetDeltaState(new SQLiteObjectStore(_storage), new DataContext(null, adapter, context.Dataset, query)));
            first.SaveState();

            var second = new ProcessDeltasWorker(_core, context, query, null);
            // Row 1 is deleted and row 2 changed, so both are existing. Row 3 is new. Row 4 is
            // flagged deleted with the number 1 but was never known, so it is dropped. Row 5 is
            // unchanged and dropped too.
            var result = second.Process(schema, Rows("[{id:'1',isDeleted:true},{id:'2',name:'B'},{id:'3',name:'c'},{id:'4',isDeleted:1},{id:'5',name:'e'}]"), false);
            Assert.Equal(new[] { "3" }, result.NewArray.Select(r => (string)r["id"]));
            Assert.Equal(new[] { "1", "2" }, result.ExistingArray.Select(r => (string)r["id"]));
            second.SaveState();

            // The second worker started with a null state, yet the first worker's 2020-01-01 must
            // still be the saved state.
            Assert.Equal(new DateTime(2020, 1, 1), ProcessDeltasWorker.GetDeltaState(new SQLiteObjectStore(_storage), new DataContext(null, adapter, context.Dataset, query)).GetValue());
            // With the last argument true, rows that are already known come back as new.
            Assert.Equal(2, new ProcessDeltasWorker(_core, context, query, null).Process(schema, Rows("[{id:'2',name:'B'},{id:'3',name:'c'}]"), true).NewArray.Count);
            // Row 1 was already reported deleted, so repeating the deletion yields no existing
            // rows.
            Assert.Empty(new ProcessDeltasWorker(_core, context, query, null).Process(schema, Rows("[{id:'2',name:'B'},{id:'3',name:'c'},{id:'1',isDeleted:true}]"), false).ExistingArray);
        }
    }
}
