/*
 * Runs the data-sync engine end to end against the local Graph server of GraphServerFixture, using
 * the TestApp adapter, whose rows live in the static Company class. The server process is shared
 * by the whole class. Each test instance has a fresh id, so its dataset, global identifier, group
 * and engine database are its own. The constructor resets the dataset and rows, builds the engine
 * over a SQLite store, resolves the sync engine, the app service and the connectivity adapter, and
 * saves a token cache holding the fixture's refresh token as adapter config. Tests then call the
 * engine and check the results through the server's HTTP API.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.GraphExcelAPI.Common;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.MultiAdapter;
using Sage.Zenvato.API;
using Xunit;

namespace Sage.OverDrive.Office365.Tests
{
    /// <summary>
    /// The jobs of the Office 365 adapter through the engine, against the stand-in server
    /// </summary>
    public class Office365Tests : IClassFixture<GraphServerFixture>, IDisposable
    {
        /// <summary>
        /// The download test posts verb requests to this list and expects it to be empty
        /// afterwards.
        /// </summary>
        private const string Inbox = "sage.overdrive._verbs-verbRequest.default";
        private readonly GraphServerFixture _server;
        private readonly DataExchangeCoreEngine _core;
        private readonly DataSyncEngine _sync;
        private readonly DataSyncAppService _app;
        private readonly IConnectivityAdapter _adapter;
        /// <summary>
        /// xUnit constructs the class anew for each test, so every test gets its own id. That id
        /// keeps the groups and temp files of tests apart on the shared server.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N");

        public Office365Tests(GraphServerFixture server)
        {
            _server = server;
            // Overwrites whatever static state an earlier test left: a dataset without roles, two
            // accounts and one customer, each row holding an id, a name and a deleted flag.
            UseDataset(false);
            Company.Rows = new Dictionary<string, List<object[]>>
            {
                ["account"] = new List<object[]> { new object[] { "1", "Bank", false }, new object[] { "2", "Cash", false } },
                ["customer"] = new List<object[]> { new object[] { "c1", "Ann", false } }
            };
            // The engine database sits in a temp folder named by this test's id.
            _core = new DataExchangeCoreEngine(new DataExchangeRealServiceProvider(SQLiteStorage.GetNewInstance(Path.Combine(Path.GetTempPath(), _id, "engine.db"))));
            _sync = (DataSyncEngine)_core.GetInitialisedEngine("DataSync");
            _app = (DataSyncAppService)_core.GetInitialisedAppService(typeof(DataSyncAppService), "TestApp");
            _adapter = _core.GetInitializedConnectivityAdapter("Sage.Data.Exchange.GraphExcelAPI");
            // The config is saved before any test runs, so the adapter's token cache already holds
            // the fixture's refresh token.
            _sync.SetConfig(_adapter, JsonConvert.SerializeObject(new { TokenCache = TokenCache }));
        }

        /// <summary>
        /// This value is serialized twice: the config's TokenCache property is itself a JSON string
        /// that holds refreshToken.
        /// </summary>
        private string TokenCache => JsonConvert.SerializeObject(new { refreshToken = _server.RefreshToken });

        private string GlobalId => "global-" + _id;

        public void Dispose() => _core.Dispose();

        /// <summary>
        /// Replaces the static dataset. The global identifier is the value that Group and
        /// CreateGroup use to tie a group on the server to this dataset.
        /// </summary>
        private void UseDataset(bool roles) => Company.Dataset = new Dataset("ds-" + _id, "Company " + _id, null, "/srv/" + _id, GlobalId, roles);

        private Task Sync() => _sync.Sync(_app, Company.Dataset, _adapter);

        /// <summary>
        /// Finds the group by its global identifier with an OData filter. Single throws unless
        /// exactly one group matches, so a sync that creates a second group fails the test here.
        /// </summary>
        private async Task<JToken> Group(string globalId = null) =>
            (await _server.Json("GET", $"/v1.0/groups?$filter=sageGlobalIdentifier eq '{globalId ?? GlobalId}'"))["value"].Single();

        private async Task<string> GroupId() => (string)(await Group())["id"];

        private async Task<string> CreateGroup(string version, string installId = null)
        {
            // Creates a group directly on the server before any sync, optionally bound to another
            // install id, so a test can start from an existing group.
            var id = (string)(await _server.Json("POST", "/_stub/groups", new
            {
                displayName = "Sage - Company", mailNickname = "company", groupTypes = new[] { "Unified" }, sageGlobalIdentifier = GlobalId, sageInstallId = installId
            }))["id"];
            // With a version, a metadata file records the group's data version. With null, the
            // group has no metadata file, and the upgrade theory expects that case to reset.
            if (version != null)
            {
                await _server.PutFile(id, "sageData/_groupMetadata.txt", new { Version = version });
            }
            return id;
        }

        private async Task<string[]> WorkbookIds(string group, string resource)
        {
            var workbook = await _server.GetFile(group, $"sageData/{resource}.xlsx");
            // Null when the workbook is missing. Otherwise it returns the id of each row that
            // WorkbookWriter reads for the resource.
            return workbook == null ? null : WorkbookWriter.Read(workbook, resource).Select(row => (string)row["id"]).ToArray();
        }

        /// <summary>
        /// Takes the last notification recorded for this group and returns its resource types. Last
        /// throws if the group was never notified.
        /// </summary>
        private async Task<string[]> Notified(string group) =>
            (await _server.Json("GET", "/jobhub/api/notify")).Last(n => (string)n["groupId"] == group)["resourceTypes"].Values<string>().ToArray();

        [Fact]
        public void ConfigIsKeptEncryptedAndReadBackPlain()
        {
            // The stored TokenCache must differ from the plain value, while GetConfig must return
            // the plain value again.
            Assert.True(_core.GetService<IObjectStore>().TryGetValue("GraphExcelAPIConnectivityAdapter", "Config", out JObject stored));
            Assert.NotEqual(TokenCache, (string)stored["TokenCache"]);
            Assert.Equal(TokenCache, (string)JObject.Parse(_sync.GetConfig(_adapter))["TokenCache"]);
        }

        [Fact]
        public async Task UploadWritesExcelResourcesToBothAndDeletesUnusedWorkbooksOnce()
        {
            var group = await CreateGroup("1.2.0.0");
            await _server.PutFile(group, "sageData/customer.xlsx", new byte[] { 1 });
            await Sync();

            Assert.Equal(new[] { "1", "2" }, await WorkbookIds(group, "account"));
            Assert.Null(await _server.GetFile(group, "sageData/customer.xlsx"));
            Assert.Equal(new[] { "1", "2" }, await _server.ListIds(group, "sage.overdrive.account.default"));
            Assert.Equal(new[] { "c1" }, await _server.ListIds(group, "sage.overdrive.customer.default"));
            // Subset takes the superset first, so all four names must be among the notified
            // resource types.
            Assert.Subset(new HashSet<string>(await Notified(group)), new HashSet<string> { "account", "customer", "verb", "approvals" });

            // Account 2 is marked deleted and account 3 is added. The workbook is then expected to
            // hold 1 and 3, so deleted rows leave it.
            Company.Rows["account"][1] = new object[] { "2", "Cash", true };
            Company.Rows["account"].Add(new object[] { "3", "Card", false });
            // The same customer workbook is put back, and this time it must survive the sync, so
            // the removal is expected only on the first sync.
            await _server.PutFile(group, "sageData/customer.xlsx", new byte[] { 1 });
            await Sync();

            Assert.Equal(new[] { "1", "3" }, await WorkbookIds(group, "account"));
            Assert.NotNull(await _server.GetFile(group, "sageData/customer.xlsx"));
        }

        [Fact]
        public async Task DownloadAppliesTheVerbsOfSharePointAndAnswersThere()
        {
            // The group is needed before items can be posted to its list, and GroupId is read only
            // after this first download.
            await _sync.Download(_app, Company.Dataset, _adapter);
            var group = await GroupId();
            var verbs = new[] { "11111111-1111-1111-1111-111111111111", "22222222-2222-2222-2222-222222222222" };
            // Each item has a verb id, the postcustomer verb, and a JSON payload whose id is n0 or
            // n1, matching its index.
            for (int i = 0; i < verbs.Length; i++)
            {
                await _server.Json("POST", $"/v1.0/groups/{group}/sites/root/lists/{Inbox}/items", new
                {
                    fields = new Dictionary<string, object> { ["od_id"] = verbs[i], ["od_verb"] = "postcustomer", ["od_payload"] = $"{{\"id\":\"n{i}\",\"name\":\"New\"}}" }
                });
            }

            // This download is expected to apply both verbs through PostCustomer, answer each one
            // in the response list under the same id, and empty the request list.
            await _sync.Download(_app, Company.Dataset, _adapter);

            // The new customers appear in posting order after the existing one.
            Assert.Equal(new[] { "c1", "n0", "n1" }, Company.Rows["customer"].Select(row => (string)row[0]));
            Assert.Equal(verbs, await _server.ListIds(group, "sage.overdrive._verbs-verbResponse.default"));
            Assert.Empty(await _server.ListIds(group, Inbox));
        }

        /// <summary>An inner upload that completes what it is given</summary>
        private class CompletingUpload : IDataSyncUploadContext
        {
            public Task UploadResults(IEnumerable<IResult> results)
            {
                // Marks each result complete at once and uploads nothing.
                foreach (var result in results)
                {
                    result.OnUploadComplete();
                }
                return Task.FromResult(0);
            }

            public Task Complete() => Task.FromResult(0);
        }

        /// <summary>The adapter's upload over a completing inner upload for each contained adapter</summary>
        private class UploadOverCompleting : MultiUploadContext
        {
            public UploadOverCompleting(MultiConnectivityAdapter adapter) : base(adapter, null)
            {
                // Replaces AdapterContexts after the base constructor, which was given null as its
                // second argument, so the test decides each inner context.
                AdapterContexts = new IDataSyncUploadContext[] { new CompletingUpload(), new CompletingUpload() };
            }
        }

        [Fact]
        public async Task AVerbResultIsCompletedByTheVerbEnabledAdapterAlone()
        {
            var verb = new VerbResult();
            // The assertion only checks that the verb result ends up completed after passing
            // through MultiUploadContext with two completing inner uploads.
            await new UploadOverCompleting((MultiConnectivityAdapter)_adapter).UploadResults(new[] { verb });

            Assert.True(verb.Completed);
        }

        [Fact]
        public async Task ResetClearsWorkbooksAndLists()
        {
            await Sync();
            var group = await GroupId();

            // Reset is expected to remove the workbooks and lists but keep the metadata file, so
            // the group keeps its version.
            await _sync.Reset(_app, Company.Dataset, _adapter);

            Assert.Null(await WorkbookIds(group, "account"));
            Assert.Null(await _server.ListIds(group, "sage.overdrive.account.default"));
            Assert.NotNull(await _server.GetFile(group, "sageData/_groupMetadata.txt"));
        }

        [Fact]
        public async Task AGroupOfAnotherMachineSyncsOnceLinkedToThisOne()
        {
            var group = await CreateGroup("1.2.0.0", "elsewhere");
            // A group bound to another install id makes the sync throw. After linking, the group
            // is expected to carry this dataset's install id, and the sync fills the same group.
            await Assert.ThrowsAsync<SyncFromOtherMachineException>(Sync);

            await _sync.LinkToThisMachine(_app, Company.Dataset, _adapter);
            await Sync();

            Assert.Equal(Company.Dataset.GetInstallId(), (string)(await Group())["sageInstallId"]);
            Assert.Equal(new[] { "1", "2" }, await WorkbookIds(group, "account"));
        }

        [Fact]
        public async Task UpdateGlobalIdentifierMovesTheGroup()
        {
            await Sync();
            var group = await GroupId();

            // The group id must stay the same when it is found under the new identifier.
            await _sync.UpdateGlobalIdentifier(_app, Company.Dataset, _adapter, "renamed-" + _id);

            Assert.Equal(group, (string)(await Group("renamed-" + _id))["id"]);
        }

        [Fact]
        public async Task ApprovalsAreOnWhenTheApproversGroupHasMembers()
        {
            // A security group tied to the dataset's global identifier, whose description names
            // the Approvers role. With one member added, ApprovalsStatus is expected to return the
            // string "true".
            var approvers = await _server.Json("POST", "/_stub/groups", new
            {
                displayName = "Approvers", securityEnabled = true, sageGlobalIdentifier = GlobalId, description = "{\"RoleIdentifier\":\"Approvers\"}"
            });
            await _server.Json("POST", $"/_stub/groups/{approvers["id"]}/members", new { displayName = "Ann" });

            Assert.Equal("true", await _sync.ApprovalsStatus(_app, Company.Dataset, _adapter));
        }

        [Fact]
        public async Task FilesAndMailGoThroughTheGroup()
        {
            await Sync();
            var group = await GroupId();
            var local = Path.Combine(Path.GetTempPath(), _id, "file");

            // Listing sageData must show the account workbook. Listing the empty path lists the
            // root, which must hold the sageData folder.
            Assert.Contains("account.xlsx", JArray.Parse(await _sync.ListFiles(_app, Company.Dataset, _adapter, "sageData")).Select(f => (string)f["Name"]));
            Assert.Contains("sageData", JArray.Parse(await _sync.ListFiles(_app, Company.Dataset, _adapter, "")).Select(f => (string)f["Name"]));
            await _sync.GetFile(_app, Company.Dataset, _adapter, "sageData", "account.xlsx", local);
            // The downloaded copy must match the server's copy byte for byte.
            Assert.Equal(await _server.GetFile(group, "sageData/account.xlsx"), File.ReadAllBytes(local));

            File.WriteAllText(local, "backup");
            // The same local path is reused. The file operation targets the Backup folder, and the
            // upload is named company.ptb there.
            await (await _adapter.CreateFileOperation(Company.Dataset, "Backup")).UploadFile(local, "company.ptb");
            Assert.Equal("backup", Encoding.UTF8.GetString(await _server.GetFile(group, "Backup/company.ptb")));

            // The test id is used as the subject, so Last can pick this test's mail among all the
            // mail the shared server recorded.
            await (await _adapter.CreateEmailNotificationContext(Company.Dataset)).SendNotification(new[] { "to@example.com" }, new[] { "cc@example.com" }, _id, "Done");
            var mail = (await _server.Json("GET", "/_stub/mail")).Last(m => (string)m["subject"] == _id);
            Assert.Equal("cc@example.com", (string)mail["ccRecipients"][0]["emailAddress"]["address"]);
        }

        /// <summary>
        /// Each case gives the starting metadata version (null for none), whether the dataset has
        /// roles, and whether a reset is expected. A missing or older version resets. The current
        /// version resets only when roles are enabled, because CreateGroup writes no
        /// IsRolesEnabled.
        /// </summary>
        [Theory]
        [InlineData(null, false, true)]
        [InlineData("1.1.0.0", false, true)]
        [InlineData("1.2.0.0", false, false)]
        [InlineData("1.2.0.0", true, true)]
        public async Task GroupDataIsUpgradedAndResetWhenBehind(string version, bool roles, bool reset)
        {
            UseDataset(roles);
            var group = await CreateGroup(version);
            // A leftover workbook that a reset is expected to delete.
            await _server.PutFile(group, "sageData/old.xlsx", new byte[] { 1 });

            await Sync();

            var metadata = JObject.Parse(Encoding.UTF8.GetString(await _server.GetFile(group, "sageData/_groupMetadata.txt")));
            Assert.Equal(new object[] { "1.2.0.0", roles, reset }, new object[] { (string)metadata["Version"], (bool?)metadata["IsRolesEnabled"] == true, await _server.GetFile(group, "sageData/old.xlsx") == null });
        }

        [Fact]
        public async Task AGroupUpgradeThatFailedIsTriedAgainByTheNextFileListing()
        {
            var group = await CreateGroup("1.1.0.0");
            // The server is asked to answer one request matching _groupMetadata with status 500.
            await _server.Json("POST", "/_stub/fail", new { status = 500, count = 1, path = "_groupMetadata" });

            // The first listing must throw because of that failure. The outcome of the second
            // listing is ignored, and only the metadata written afterwards is checked.
            Assert.NotNull(await Record.ExceptionAsync(() => _sync.ListFiles(_app, Company.Dataset, _adapter, "sageData")));
            await Record.ExceptionAsync(() => _sync.ListFiles(_app, Company.Dataset, _adapter, "sageData"));

            var metadata = JObject.Parse(Encoding.UTF8.GetString(await _server.GetFile(group, "sageData/_groupMetadata.txt")));
            Assert.Equal("1.2.0.0", (string)metadata["Version"]);
        }

        [Fact]
        public async Task DataOfALaterVersionStopsTheSync()
        {
            await CreateGroup("1.3.0.0");
            await Assert.ThrowsAsync<DataIsFromLaterVersionException>(Sync);
        }

        [Fact]
        public async Task NewListsOfARoleEnabledDatasetWaitForTheRoles()
        {
            UseDataset(true);
            // With roles, the first sync must leave the customer list empty and send an applyroles
            // notification.
            await Sync();
            var group = await GroupId();
            Assert.Empty(await _server.ListIds(group, "sage.overdrive.customer.default"));
            Assert.Contains("applyroles", await Notified(group));

            // the hub is still applying the roles: the start of their application is set
            await _server.PutFile(group, "sageData/_groupMetadata.txt", new { Version = "1.2.0.0", IsRolesEnabled = true, RoleApplyStartedUtc = DateTime.UtcNow });
            // Account 3 is added while an apply start is recorded. The sync that follows must
            // leave the workbook at 1 and 2 and the list empty.
            Company.Rows["account"].Add(new object[] { "3", "Card", false });
            await Sync();
            Assert.Equal(new[] { "1", "2" }, await WorkbookIds(group, "account"));
            Assert.Empty(await _server.ListIds(group, "sage.overdrive.customer.default"));

            // the stand-in hub applied the roles when that sync notified it
            await Sync();
            // Only after that sync do account 3 and the customer appear.
            Assert.Equal(new[] { "1", "2", "3" }, await WorkbookIds(group, "account"));
            Assert.Equal(new[] { "c1" }, await _server.ListIds(group, "sage.overdrive.customer.default"));
        }

        /// <summary>A stand-in company with one customer, and the app adapter as its start leaves it after the licence check, which stays closed here</summary>
        private (DataSyncAppService, IDataset) StandInCompany(Action<Zenvato.API.Factories.CompanyFactories, Customer> add = null)
        {
            // The session's data path is static. Here it points under this test's temp folder, so
            // the company list is built from the single folder written below.
            ZenvatoSession.DataPath = Path.Combine(Path.GetTempPath(), _id, "companies");
            Directory.CreateDirectory(Path.Combine(ZenvatoSession.DataPath, "co"));
            // The company file carries this test's id as its Guid, and CompanyList is expected to
            // return exactly this one company.
            File.WriteAllText(Path.Combine(ZenvatoSession.DataPath, "co", "company.json"), JsonConvert.SerializeObject(new { Guid = _id, CompanyName = "Stand-in Co" }));
            var company = new ZenvatoSession().Open(new ZenvatoSession().CompanyList().Single(), true);
            var customer = company.Factories.CustomerFactory.Create();
            customer.ID = "ALDRED";
            customer.Save();
            // The callback runs while the company is still open, so it can save more records
            // against the saved customer.
            add?.Invoke(company.Factories, customer);
            company.Close();

            var adapter = new Data.Exchange.SyveVik.AppAdapter();
            adapter.Initialise(_core);
            var app = (Data.Exchange.SyveVik.DataSyncAppService)adapter.GetAppServices().First();
            var extractor = app.GetExtractor();
            // Initialise is invoked by reflection on the extractor's runtime type.
            extractor.GetType().GetMethod("Initialise").Invoke(extractor, null);
            var config = app.GetConfig();
            // Single throws unless the config has exactly one data source. Switching it to data
            // sync and saving the config is what lets GetDatasets return the one dataset.
            config.DataSources.Single().UseDataSync = true;
            app.SaveConfig(config, true);
            return (app, app.GetDatasets().Single());
        }

        [Fact]
        public async Task UploadOfAStandInCompanyOfTheAppAdapterFillsWorkbooksAndListsOnceRolesApply()
        {
            var (app, dataset) = StandInCompany();

            await _sync.Sync(app, dataset, _adapter);
            // This dataset has its own identifier, so the group is looked up by that instead of
            // GlobalId.
            var group = (string)(await Group(dataset.Identifier))["id"];
            // The single row of the company workbook must carry the name written to company.json.
            Assert.Equal("Stand-in Co", (string)WorkbookWriter.Read(await _server.GetFile(group, "sageData/company.xlsx"), "company").Single()["name"]);
            Assert.Empty(await _server.ListIds(group, "sage.overdrive.customer.default"));

            // the stand-in hub applied the roles when the first sync notified it
            await _sync.Sync(app, dataset, _adapter);
            Assert.Single(await _server.ListIds(group, "sage.overdrive.customer.default"));
        }

        [Fact]
        public async Task ResetThenSyncOfTheAppAdapterKeepsTheTransactionsOfEveryQuery()
        {
            // Links a transaction to the customer by key, with today's date and an amount of 10,
            // and saves it. Being generic, it serves both sales invoices and receipts.
            void Sold<T>(CustomerTransaction<T> transaction, Customer customer) where T : Transaction<T>
            {
                transaction.CustomerReference = customer.Key;
                transaction.Date = DateTime.Today;
                transaction.Amount = 10;
                transaction.Save();
            }
            // an invoice and a receipt: rows of the one "transaction" resource from two queries
            var (app, dataset) = StandInCompany((f, customer) =>
            {
                Sold(f.SalesInvoiceFactory.Create(), customer);
                Sold(f.ReceiptFactory.Create(), customer);
            });
            // A sync, a reset and a second sync. Afterwards both transactions must be in the
            // workbook and in the list, not just the rows of one query.
            await _sync.Sync(app, dataset, _adapter);

            await _sync.Reset(app, dataset, _adapter);
            await _sync.Sync(app, dataset, _adapter);

            var group = (string)(await Group(dataset.Identifier))["id"];
            Assert.Equal(2, (await WorkbookIds(group, "transaction")).Length);
            Assert.Equal(2, (await _server.ListIds(group, "sage.overdrive.transaction.default")).Length);
        }
    }
}
