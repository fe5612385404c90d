/*
 * Runs the DataSync and Backup engines directly through a core engine built over a fresh SQLite
 * storage. The test adapters supply rows and verbs and record what happens in World. The
 * constructor clears World, initialises the DataSync engine, its app service and the test
 * connectivity adapter, then clears World.Events. That keeps initialisation events out of the
 * ordered event assertions. Each test fills World.Rows or World.Verbs, awaits an engine operation,
 * and compares the uploaded results and the recorded event sequence.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Xunit;

namespace Sage.Data.Exchange.Tests
{
    public class EngineJobTests : IDisposable
    {
        /// <summary>
        /// The database sits under a new GUID folder, so state saved by one test instance is not
        /// seen by another.
        /// </summary>
        private readonly SQLiteStorage _storage = SQLiteStorage.GetNewInstance(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "engine.db"));
        private readonly DataExchangeCoreEngine _core;
        private readonly DataSyncEngine _dataSync;
        private readonly DataSyncAppService _app;

        public EngineJobTests()
        {
            // Cleared before the core is built, because adapter initialisation records into
            // World.Events and leftovers from an earlier test could remain.
            World.Clear();
            _core = new DataExchangeCoreEngine(new DataExchangeRealServiceProvider(_storage));
            _dataSync = (DataSyncEngine)_core.GetInitialisedEngine("DataSync");
            _app = (DataSyncAppService)_core.GetInitialisedAppService(typeof(DataSyncAppService), "TestApp");
            // Initialising the adapter here records its init events; they are cleared on the next
            // line, so tests see only operation events.
            _core.GetInitializedConnectivityAdapter(TestConnectivityAdapter.AdapterId);
            World.Events.Clear();
        }

        public void Dispose() => _core.Dispose();

        /// <summary>
        /// The most recent upload, cast to DataQueryResult; this throws InvalidCastException when
        /// the last upload was a verb result.
        /// </summary>
        private DataQueryResult LastUpload => (DataQueryResult)World.Uploaded.Last();

        /// <summary>
        /// Returns the "id" of each element of the JSON array, in array order.
        /// </summary>
        private static string[] Ids(string jsonArray) => JArray.Parse(jsonArray).Select(r => (string)r["id"]).ToArray();

        [Fact]
        public async Task SyncUploadsNewRowsThenOnlyChangesFromTheSavedState()
        {
            World.Rows.Add(new object[] { "1", "a", false });
            World.Rows.Add(new object[] { "2", "b", false });
            // First sync: no delta state is saved yet, so CustomerQuery records a null state and
            // both rows are expected as new.
            await _dataSync.Sync(_app, null, null);

            Assert.Equal(new[] { "1", "2" }, Ids(LastUpload.NewJsonArray));
            Assert.Equal("[]", LastUpload.ExistingJsonArray);
            Assert.True(LastUpload.Completed);
            // The upload context is completed in Normal push mode and disposed before the
            // connectivity context is completed and disposed.
            Assert.Equal(new[] { "upload.complete:Normal", "upload.dispose", "connectivity.complete", "connectivity.dispose" }, World.Events);

            // Second pass: row "2" changes name, and a third row repeats id "1" with isDeleted
            // true. Only these two are expected, as existing rows in reader order "2", "1"; the
            // unchanged first row is not sent.
            World.Rows[1] = new object[] { "2", "B", false };
            World.Rows.Add(new object[] { "1", "a", true });
            await _dataSync.Sync(_app, null, null);

            Assert.Equal("[]", LastUpload.NewJsonArray);
            Assert.Equal(new[] { "2", "1" }, Ids(LastUpload.ExistingJsonArray));
            Assert.Null(World.StatesSeen[0]);
            // The state handed to the second run is DateTime text. Rebuilt as a System.DateTime,
            // it must be under a minute old, so it was stamped by the first sync.
            Assert.True(DateTime.Now - (DateTime)new QueryDeltaState { Value = World.StatesSeen[1], TypeValue = "System.DateTime" }.GetValue() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task ResetThenSyncPushesEverythingAgain()
        {
            World.Rows.Add(new object[] { "1", "a", false });
            await _dataSync.Sync(_app, null, null);
            // Keeps only the events of the Reset and the following Sync.
            World.Events.Clear();

            await _dataSync.Reset(_app, null, null);
            await _dataSync.Sync(_app, null, null);

            Assert.Equal(new[] { "1" }, Ids(LastUpload.NewJsonArray));
            Assert.Null(World.StatesSeen.Last());
            // Reset gets a connectivity context, switches to Push mode and disposes that context.
            // The next Sync uploads in Push mode, goes back to Normal and sees a null state, so
            // row "1" is new again.
            Assert.Equal(new[] { "reset:True", "pushmode:Push", "connectivity.dispose", "upload.complete:Push", "upload.dispose", "pushmode:Normal", "connectivity.complete", "connectivity.dispose" }, World.Events);
        }

        [Fact]
        public async Task SyncThatRequiresResetResetsAndPushes()
        {
            // The test adapter throws RequiresResetException once, from its first non-reset
            // GetConnectivityContext. Sync is then expected to reset and push, giving the same
            // first four events as an explicit Reset plus upload.
            World.RequireReset = true;
            World.Rows.Add(new object[] { "1", "a", false });

            await _dataSync.Sync(_app, null, null);

            Assert.Equal(new[] { "reset:True", "pushmode:Push", "connectivity.dispose", "upload.complete:Push" }, World.Events.Take(4));
            Assert.Equal(new[] { "1" }, Ids(LastUpload.NewJsonArray));
        }

        [Fact]
        public async Task DownloadAppliesVerbsOfEveryInboxAndUploadsTheirResults()
        {
            Guid created = Guid.NewGuid();
            // The empty key is the default inbox. It holds PostCustomer, which should match the
            // verb type "postcustomer" despite case, and "fly", which no verb type supports.
            World.Verbs[string.Empty] = new JArray(
                new JObject { ["id"] = "11111111-1111-1111-1111-111111111111", ["verb"] = "PostCustomer", ["clientId"] = "c1", ["payload"] = new JObject { ["newId"] = created.ToString() } },
                new JObject { ["id"] = "22222222-2222-2222-2222-222222222222", ["verb"] = "fly" }).ToString();
            // This payload is JSON text containing "fail", so TestVerb throws "refused" when it is
            // applied.
            World.Verbs["Approvals.Transactions"] = new JArray(
                new JObject { ["id"] = "33333333-3333-3333-3333-333333333333", ["verb"] = "posttransaction", ["location"] = "Approvals.Transactions", ["payload"] = "{\"fail\":1}" }).ToString();

            await _dataSync.Download(_app, null, null);

            var results = World.Uploaded.Cast<VerbResult>().ToList();
            // Results are told apart by the first digit of their ids: the Approvals.Transactions
            // inbox result comes first, then the default inbox's two in their array order.
            Assert.Equal(new[] { "3", "1", "2" }, results.Select(r => r.VerbId.ToString().Substring(0, 1)));
            // The failure carries the exception message, the inbox location and the Approvals
            // domain from TestVerb.
            Assert.Equal(new object[] { VerbState.Failed, "refused", "Approvals.Transactions", "Approvals" },
                new object[] { results[0].State, results[0].Messages.Single().Message, results[0].Location, results[0].Schema.Domain });
            // The success carries the GUID TestVerb stored as LastCreatedId, the clientId from the
            // verb, and Completed, which is set after upload.
            Assert.Equal(new object[] { VerbState.Succeeded, created, "c1", true }, new object[] { results[1].State, results[1].CreatedObjectId, results[1].ClientId, results[1].Completed });
            Assert.Equal("The verb 'fly' is not supported.", results[2].Messages.Single().Message);
            Assert.Contains("download.dispose", World.Events);
            Assert.Contains("connectivity.complete", World.Events);
        }

        [Fact]
        public async Task BackupUploadsFilesNotifiesAndLogs()
        {
            var backup = (BackupEngine)_core.GetInitialisedEngine("Backup");
            var app = (BackupAppService)_core.GetInitialisedAppService(typeof(BackupAppService), "Test.Backup");
            // Routes trace output into the Log table of this test's storage. The listener is
            // removed in finally, so it does not outlive the test even when the backup throws.
            var listener = new LogTraceListener(new DbLogWriter(null, _storage));
            LogManager.SetupLogging(listener);
            try
            {
                await backup.Backup(app, null, null);
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }

            // TestFiles records "basePath/storePath=contents". The single entry must be under
            // "Backup/" and hold the .ptb file TestBackup wrote with the text "backup".
            Assert.StartsWith("Backup/", World.Files.Single());
            Assert.EndsWith(".ptb=backup", World.Files.Single());
            // The only event is the notification mail, carrying TestBackup's notification text.
            Assert.Equal(new[] { "mail:boss@example.com:Backed up." }, World.Events);
            // The backup's log row must carry the engine type, application code, dataset and app
            // adapter.
            Assert.Equal(1, ClientTests.CountLog(_storage.DatabasePath, "EngineType = 'Backup' AND ApplicationCode = 'BackupUpload' AND Dataset = 'ds1' AND AppAdapter = 'TestApp'"));
        }
    }
}
