// The stand-in Graph server, the engine with the SharePoint adapter, and a small app service of the tests' own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Sage.OverDrive.Office365.Tests;
using Sage.OverDrive.SharePoint.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.OverDrive.SharePoint.Tests
{
    /// <summary>
    /// Every test class marked with the "server" collection shares one ServerFixture. Together with
    /// the assembly-wide DisableTestParallelization, the tests run one at a time against one
    /// server. That matters because TestData is static and each test clears it.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Holds the GraphServerFixture for the lifetime of the collection. Its helpers let tests read
    /// the server's JSON directly, around the adapter, to check what a sync left behind.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly GraphServerFixture _graph = new GraphServerFixture();

        public ServerFixture()
        {
            // Sets the process-wide variable before any EngineTest builds its engine. Because it
            // is process-wide, it holds for every test in the collection.
            Environment.SetEnvironmentVariable("Microsoft.SharePoint.Client.ServerUri", _graph.Uri);
            // The cache is a JSON object with a single refreshToken property taken from the
            // server. EngineTest saves it into the adapter's Config. A test that saves an empty
            // Config instead expects InvalidCredentialsException.
            TokenCache = new JObject { ["refreshToken"] = _graph.RefreshToken }.ToString();
        }

        public string TokenCache { get; }

        /// <summary>Sends a request to the server with the tests' token and returns its JSON answer, or null when it failed.</summary>
        public JToken Send(HttpMethod method, string path, object body = null) => _graph.Json(method.Method, path, body).Result;

        /// <summary>
        /// Posts status, count and path to /_stub/fail. The tests read it as failing the next count
        /// requests whose path matches. For example, Fail(401, 2, "/sites/root/lists") makes a
        /// GetLists call fail even after one retry.
        /// </summary>
        public void Fail(int status, int count, string path) => Send(HttpMethod.Post, "/_stub/fail", new { status, count, path });

        /// <summary>
        /// Finds the group whose sageGlobalIdentifier equals the dataset's global identifier and
        /// takes the first match. It throws rather than returning null when the request fails or no
        /// group matches.
        /// </summary>
        public string GroupId(IDataset dataset) =>
            (string)Send(HttpMethod.Get, $"/v1.0/groups?$filter=sageGlobalIdentifier eq '{dataset.GetGlobalIdentifier()}'")["value"][0]["id"];

        /// <summary>The fields of the items of a list of the dataset's group site, or null when the list is absent.</summary>
        public List<JObject> Items(IDataset dataset, string list)
        {
            // $top=999 asks for up to 999 items in one answer, and no further page is read here.
            // The list name is put into the path as given.
            var answer = Send(HttpMethod.Get, $"/v1.0/groups/{GroupId(dataset)}/sites/root/lists/{list}/items?expand=fields&$top=999");
            // A failed request, for instance an absent list, yields null through the
            // null-conditionals. Otherwise each item's "fields" object is returned, such as od_id
            // or od_name.
            return (answer?["value"] as JArray)?.Select(i => (JObject)i["fields"]).ToList();
        }

        /// <summary>
        /// Returns the display names of every list on the group's root site. The reset test uses it
        /// to check that no sage.overdrive list is left.
        /// </summary>
        public string[] Lists(IDataset dataset) =>
            Send(HttpMethod.Get, $"/v1.0/groups/{GroupId(dataset)}/sites/root/lists")["value"].Select(l => (string)l["displayName"]).ToArray();

        public void Dispose() => _graph.Dispose();
    }

    /// <summary>The engine over a fresh store, with the adapter signed in, for one dataset of its own.</summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own dataset and its own
        /// SQLite store. Only the static TestData and the shared server carry over between tests.
        /// </summary>
        protected EngineTest(ServerFixture server)
        {
            Server = server;
            // TestData is static, so it is emptied before the test adds rows. This relies on the
            // collection running tests one at a time.
            TestData.Clear();
            // The identifier is a new GUID in "N" format, and the name is "Company " plus six hex
            // digits of another GUID. Each test therefore finds its own group on the shared
            // server.
            Dataset = new Dataset(Guid.NewGuid().ToString("N"), "Company " + Guid.NewGuid().ToString("N").Substring(0, 6), "Company", null, null, false);
            // The store is a new file, engine.db, in a new GUID-named folder under the temp path.
            Core = new DataExchangeCoreEngine(new DataExchangeRealServiceProvider(SQLiteStorage.GetNewInstance(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "engine.db"))));
            DataSync = (DataSyncEngine)Core.GetInitialisedEngine("DataSync");
            App = (DataSyncAppService)Core.GetInitialisedAppService(typeof(DataSyncAppService), TestAppAdapter.AppId);
            Adapter = (SharePointConnectivityAdapter)Core.GetInitializedConnectivityAdapter(SharePointConnectivityAdapter.AdapterId);
            // The token cache is saved after the adapter is obtained and before any test body
            // runs, so the first Sync or Connect is already signed in.
            Adapter.SaveConfig(new Config { TokenCache = server.TokenCache });
        }

        protected ServerFixture Server { get; }

        protected Dataset Dataset { get; }

        protected DataExchangeCoreEngine Core { get; }

        protected DataSyncEngine DataSync { get; }

        protected DataSyncAppService App { get; }

        protected SharePointConnectivityAdapter Adapter { get; }

        protected Task Sync() => DataSync.Sync(App, Dataset, Adapter);

        /// <summary>A SharePoint client and token over a connectivity context of the adapter, as its contexts build them.</summary>
        protected async Task<(ISharePointClient, MicrosoftApiToken)> Connect(IDataset dataset = null)
        {
            // Builds a context the same way the adapter's own contexts are built. The dataset
            // argument lets one test connect a second dataset and get a token for another group.
            // The host name and root site name come from the Office 365 Graph context of the
            // connectivity context.
            var context = new DataContext(Adapter, Adapter, dataset ?? Dataset);
            context.ConnectivityContext = await Adapter.GetConnectivityContext(context);
            var graph = context.ConnectivityContext.GetOffice365Context().GraphContext;
            return (new DefaultSharePointClientFactory().Create(new GraphRequest(new GraphRetryStrategy()), null, graph.HostName, graph.RootSiteName), await new MicrosoftApiToken(context).GetToken());
        }

        public void Dispose() => Core.Dispose();
    }

    /// <summary>
    /// Holds state shared between the tests and the engine's callbacks. Each Customers row follows
    /// the schema order id, name, credit.limit, isDeleted. Applied collects every payload given to
    /// TestVerb.OnApply.
    /// </summary>
    public static class TestData
    {
        public static readonly List<object[]> Customers = new List<object[]>();
        public static readonly List<JObject> Applied = new List<JObject>();

        public static void Clear()
        {
            Customers.Clear();
            Applied.Clear();
        }
    }

    public class TestAppAdapter : AppAdapter
    {
        public const string AppId = "SharePointTestApp";
        private List<AppService> _services;

        protected override string OnGetId() => AppId;

        /// <summary>
        /// The service list is built on the first call and cached, so later calls return the same
        /// TestAppService.
        /// </summary>
        protected override IEnumerable<AppService> OnGetAppServices() => _services ?? (_services = new List<AppService> { new TestAppService(this) });
    }

    /// <summary>
    /// Names the SharePoint adapter for every dataset and acts as its own extractor and verb
    /// writer. It lists no datasets, so the tests pass their Dataset explicitly.
    /// </summary>
    public class TestAppService : DataSyncAppService, IDataSyncExtractor, IDataSyncVerbWriter
    {
        public TestAppService(AppAdapter appAdapter) : base(appAdapter) { }

        protected override string OnGetId() => TestAppAdapter.AppId;
        protected override string OnGetName() => "Test";
        protected override string OnGetDescription() => "Test";
        protected override IEnumerable<IDataset> OnGetDatasets() => new IDataset[0];
        protected override string OnGetConnectivityAdapter(IDataset dataset) => SharePointConnectivityAdapter.AdapterId;
        protected override IDataSyncExtractor OnGetExtractor() => this;
        protected override IDataSyncVerbWriter OnGetVerbWriter() => this;
        protected override AdapterCapabilities OnGetCapabilities() => AdapterCapabilities.Bidirectional;

        public IEnumerable<IDataQuery> GetQueries() => new[] { new CustomerQuery() };
        /// <summary>
        /// The verb with a null domain is "postcustomer" with no scope. The "Approvals" verb is
        /// "posttransaction" with scope "Transactions". These two verbs match the default inbox and
        /// the Approvals.Transactions inbox.
        /// </summary>
        public IEnumerable<IVerbType> GetVerbTypes() => new IVerbType[] { new TestVerb(null), new TestVerb("Approvals") };
    }

    public class CustomerQuery : IDataQuery
    {
        public IDataSyncAppService Adapter => null;
        public string Name => "customer";
        public string Description => null;
        public bool Hidden => false;
        public string Formatter => null;
        public DataFormatting Formatting => DataFormatting.None;
        public DataQueryCapabilities Capabilities => DataQueryCapabilities.None;
        public bool IsSubQueryOnly => false;
        public IEnumerable<string> Tags => new string[0];

        /// <summary>
        /// Every Run returns a new reader and ignores stateBefore. Each sync therefore reads all of
        /// TestData.Customers, and an unchanged row reaches the engine again.
        /// </summary>
        public IDataReader Run(DataContext context, QueryDeltaState stateBefore = null) => new CustomerReader();
    }

    public class CustomerReader : IDataReader
    {
        /// <summary>
        /// Starts at -1 so that the first Read moves to row 0. When Customers is empty, the first
        /// Read already returns false.
        /// </summary>
        private int _position = -1;

        /// <summary>
        /// The property order must match the object[] rows in TestData.Customers. In RuleTests,
        /// "credit.limit" surfaces as the column od_credit_limit.
        /// </summary>
        public ObjectSchema Schema { get; } = new ObjectSchema
        {
            Name = "customer",
            Key = new PropertySchema("id", typeof(string)),
            Properties = new[] { new PropertySchema("id", typeof(string)), new PropertySchema("name", typeof(string)), new PropertySchema("credit.limit", typeof(decimal)), new PropertySchema("isDeleted", typeof(bool)) }
        };

        public bool Read() => ++_position < TestData.Customers.Count;
        public object[] GetValues() => TestData.Customers[_position];
        public void Dispose() { }
    }

    public class TestVerb : VerbType
    {
        private readonly string _domain;

        public TestVerb(string domain) => _domain = domain;

        protected override string OnGetVerb() => _domain == null ? "postcustomer" : "posttransaction";
        protected override string OnGetDescription() => Verb;
        protected override string OnGetDomain() => _domain;
        protected override string OnGetScope() => _domain == null ? null : "Transactions";

        /// <summary>
        /// The payload is recorded before the "fail" check, so refused payloads still appear in
        /// Applied. Any payload carrying a "fail" key throws "refused", which the download test
        /// expects to see in od_messages.
        /// </summary>
        protected override void OnApply(VerbDataContext context, JObject payload)
        {
            TestData.Applied.Add(payload);
            if (payload["fail"] != null)
            {
                throw new InvalidOperationException("refused");
            }
        }
    }
}
