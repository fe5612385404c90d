// Small app and connectivity adapters of the tests' own; the engine finds them in the test folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Data.Exchange.Tests
{
    /// <summary>
    /// What the adapters are given and what they saw, shared with the instances the engine creates
    /// </summary>
    public static class World
    {
        /// <summary>
        /// Each row is id, name and isDeleted, in the order of ListReader's schema. Every reader
        /// gets this same list, so changes made between syncs are seen.
        /// </summary>
        public static List<object[]> Rows = new List<object[]>();
        /// <summary>
        /// One entry per CustomerQuery.Run: the value of the state passed in, or null when there
        /// was none.
        /// </summary>
        public static List<string> StatesSeen = new List<string>();
        /// <summary>
        /// Verb arrays as JSON text, keyed by download source; the empty key stands for a null
        /// source.
        /// </summary>
        public static Dictionary<string, string> Verbs = new Dictionary<string, string>();
        /// <summary>
        /// Results handed to TestUpload, in order.
        /// </summary>
        public static List<IResult> Uploaded = new List<IResult>();
        /// <summary>
        /// Ordered trace of adapter calls, as "name" or "name:detail"; several tests compare the
        /// whole sequence.
        /// </summary>
        public static List<string> Events = new List<string>();
        public static List<string> Files = new List<string>();
        /// <summary>
        /// When set, the next GetConnectivityContext that is not resetting throws
        /// RequiresResetException and clears the flag.
        /// </summary>
        public static bool RequireReset;
        /// <summary>
        /// Recipients for backup notifications; Clear leaves this list alone.
        /// </summary>
        public static List<string> Notify = new List<string> { "boss@example.com" };

        public static void Clear()
        {
            Rows.Clear();
            StatesSeen.Clear();
            Verbs.Clear();
            Uploaded.Clear();
            Events.Clear();
            Files.Clear();
            RequireReset = false;
        }
    }

    public class TestAppAdapter : AppAdapter
    {
        private List<AppService> _services;

        protected override string OnGetId() => "TestApp";

        /// <summary>
        /// Built on first use and cached, so every call returns the same two service instances.
        /// </summary>
        protected override IEnumerable<AppService> OnGetAppServices() =>
            _services ?? (_services = new List<AppService> { new TestDataSyncAppService(this), new TestBackupAppService(this) });
    }

    public class TestDataSyncAppService : DataSyncAppService
    {
        public TestDataSyncAppService(AppAdapter appAdapter) : base(appAdapter) { }

        protected override string OnGetId() => "Test.DataSync";
        protected override string OnGetName() => "Test";
        protected override string OnGetDescription() => "Test";
        protected override IEnumerable<IDataset> OnGetDatasets() => new[] { new Dataset("ds1", "Company One", "/company", null, null, false) };
        /// <summary>
        /// Every dataset is served by the test connectivity adapter.
        /// </summary>
        protected override string OnGetConnectivityAdapter(IDataset dataset) => TestConnectivityAdapter.AdapterId;
        protected override IDataSyncExtractor OnGetExtractor() => new TestExtractor(this);
        protected override IDataSyncVerbWriter OnGetVerbWriter() => new TestVerbWriter();
        protected override AdapterCapabilities OnGetCapabilities() => AdapterCapabilities.Bidirectional;
    }

    public class TestBackupAppService : BackupAppService
    {
        public TestBackupAppService(AppAdapter appAdapter) : base(appAdapter) { }

        protected override string OnGetId() => "Test.Backup";
        protected override string OnGetName() => "Test";
        protected override string OnGetDescription() => "Test";
        protected override IEnumerable<IDataset> OnGetDatasets() => new[] { new Dataset("ds1", "Company One", "/company", null, null, false) };
        protected override string OnGetConnectivityAdapter(IDataset dataset) => TestConnectivityAdapter.AdapterId;
        protected override IBackupProcessor OnGetBackupProcessor() => new TestBackupProcessor(this);
        protected override List<string> OnToNotificationAddresses(IDataset dataset) => World.Notify;
        protected override List<string> OnCcNotificationAddresses(IDataset dataset) => new List<string>();
    }

    public class TestBackupProcessor : BackupProcessor
    {
        public TestBackupProcessor(BackupAppService appService) : base(appService) { }

        public override IBackup CreateBackup(IDataset dataset) => new TestBackup();
    }

    public class TestBackup : Model.Backup
    {
        protected override bool OnRun(INotifyProgress progress, out string notificationText)
        {
            // Writes a .ptb file with the text "backup" to the temp folder and lists it for
            // upload. Returning true gives the engine this notification text.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ptb");
            File.WriteAllText(file, "backup");
            FilesList.Add(file);
            notificationText = "Backed up.";
            return true;
        }
    }

    public class TestExtractor : DataSyncExtractor<TestDataSyncAppService>
    {
        public TestExtractor(TestDataSyncAppService appService) : base(appService) { }

        protected override IEnumerable<IDataQuery> OnGetQueries() => new[] { new CustomerQuery() };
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

        public IDataReader Run(DataContext context, QueryDeltaState stateBefore = null)
        {
            // Records the state's value, null without a state, then reads the live World.Rows
            // list.
            World.StatesSeen.Add(stateBefore?.Value);
            return new ListReader(World.Rows);
        }
    }

    public class ListReader : IDataReader
    {
        private readonly List<object[]> _rows;
        /// <summary>
        /// Starts before the first row, so the first Read moves to index 0.
        /// </summary>
        private int _position = -1;

        public ListReader(List<object[]> rows)
        {
            _rows = rows;
            var id = new PropertySchema("id", typeof(string));
            // The key is id. The property order must match the order of values in each row array.
            Schema = new ObjectSchema { Name = "customer", Key = id, Properties = new[] { id, new PropertySchema("name", typeof(string)), new PropertySchema("isDeleted", typeof(bool)) } };
        }

        public ObjectSchema Schema { get; }
        /// <summary>
        /// Moves forward before comparing: with 2 rows it returns true at positions 0 and 1 and
        /// false at 2.
        /// </summary>
        public bool Read() => ++_position < _rows.Count;
        /// <summary>
        /// Returns the stored array itself, not a copy; only valid after Read returned true.
        /// </summary>
        public object[] GetValues() => _rows[_position];
        public void Dispose() { }
    }

    public class TestVerbWriter : IDataSyncVerbWriter
    {
        /// <summary>
        /// Two verb types: postcustomer with no domain, and posttransaction in the Approvals
        /// domain.
        /// </summary>
        public IEnumerable<IVerbType> GetVerbTypes() => new IVerbType[] { new TestVerb("postcustomer", null), new TestVerb("posttransaction", "Approvals") };
    }

    public class TestVerb : VerbType
    {
        private readonly string _verb;
        private readonly string _domain;

        public TestVerb(string verb, string domain)
        {
            _verb = verb;
            _domain = domain;
        }

        protected override string OnGetVerb() => _verb;
        protected override string OnGetDescription() => _verb;
        protected override string OnGetDomain() => _domain;
        /// <summary>
        /// Only a verb with a domain has a scope, so posttransaction gets "Transactions".
        /// </summary>
        protected override string OnGetScope() => _domain == null ? null : "Transactions";

        protected override void OnApply(VerbDataContext context, JObject payload)
        {
            // A payload with a "fail" property is refused with an exception whose message the
            // failed result carries.
            if (payload["fail"] != null)
            {
                throw new InvalidOperationException("refused");
            }

            Assert.NotNull(context.ServiceProvider.GetService<IFileResourceServiceWithDownload>());
            // On success the payload must hold a GUID string under "newId"; otherwise Guid.Parse
            // throws.
            context.LastCreatedId = Guid.Parse((string)payload["newId"]);
        }
    }

    [ConnectivityAdapter]
    public class TestConnectivityAdapter : ConnectivityAdapter, IConnectivityContextProvider
    {
        public const string AdapterId = "Test.Adapter";

        /// <summary>
        /// True once the base class has its service provider.
        /// </summary>
        public bool HasServices => _serviceProvider != null;

        public async Task<IConnectivityContext> GetConnectivityContext(DataContext context, bool isResetting = false)
        {
            await Task.Yield();
            if (World.RequireReset && !isResetting)
            {
                // Cleared before throwing, so the retry made while resetting gets a context.
                World.RequireReset = false;
                throw new RequiresResetException();
            }

            return new TestConnectivity();
        }

        protected override string OnGetId() => AdapterId;
        protected override string OnGetName() => "Test";
        protected override string OnGetDescription() => "Test";
        protected override System.Drawing.Image OnGetLogo() => null;
        protected override void OnInitialise() => World.Events.Add("init");
        protected override Task OnInitialiseAsync() => Record("initAsync");
        protected override Task OnDisposeAsync() => Record("dispose");

        protected override Task<IDataSyncDownloadContext> OnCreateDownload(DataContext context) =>
            Task.FromResult<IDataSyncDownloadContext>(new TestDownload(context));

        protected override Task<IDataSyncUploadContext> OnCreateUpload(DataContext context) =>
            Task.FromResult<IDataSyncUploadContext>(new TestUpload(context));

        protected override Task<IFileOperationContext> OnCreateFileOperation(IDataset dataset, string basePath) =>
            Task.FromResult<IFileOperationContext>(new TestFiles(basePath));

        protected override Task<IConnectivityManagementContext> OnCreateConnectivityManagement(DataContext context) =>
            Task.FromResult<IConnectivityManagementContext>(null);

        protected override Task<IEmailNotificationContext> OnCreateEmailNotificationContext(IDataset dataset) =>
            Task.FromResult<IEmailNotificationContext>(new TestEmail());

        /// <summary>
        /// Records whether the reset's data context carried a connectivity context, as "reset:True"
        /// or "reset:False".
        /// </summary>
        protected override Task OnReset(DataContext context, ResetType resetType) =>
            Record("reset:" + (context.ConnectivityContext != null));

        private static Task Record(string what)
        {
            World.Events.Add(what);
            return Task.FromResult(0);
        }
    }

    public class TestConnectivity : IConnectivityContext
    {
        public Task Complete()
        {
            World.Events.Add("connectivity.complete");
            return Task.FromResult(0);
        }

        public void SetPushMode(IConnectivityAdapter connectivityAdapter, IDataset dataset, DataSyncPushMode pushMode)
        {
            World.Events.Add("pushmode:" + pushMode);
            // Also stores the push mode as DataSyncState in the adapter's object store, under a
            // context for this dataset.
            new Engine.DataSyncState { PushMode = pushMode }.SetValue(((ConnectivityAdapter)connectivityAdapter).GetService<IObjectStore>(), new DataContext(null, connectivityAdapter, dataset));
        }

        public void Dispose() => World.Events.Add("connectivity.dispose");
    }

    public class TestUpload : IDataSyncUploadContext, IDisposableAsync
    {
        private readonly DataContext _context;

        public TestUpload(DataContext context) => _context = context;

        public Task UploadResults(IEnumerable<IResult> results)
        {
            // Uploads must happen with a connectivity context attached. Each result is recorded
            // before OnUploadComplete is called on it.
            Assert.NotNull(_context.ConnectivityContext);
            foreach (IResult result in results)
            {
                World.Uploaded.Add(result);
                result.OnUploadComplete();
            }

            return Task.FromResult(0);
        }

        public Task Complete()
        {
            // Records the push mode in force when the upload completes, for example Push during a
            // reset.
            World.Events.Add("upload.complete:" + _context.PushMode);
            return Task.FromResult(0);
        }

        public Task DisposeAsync()
        {
            World.Events.Add("upload.dispose");
            return Task.FromResult(0);
        }
    }

    public class TestDownload : IDataSyncDownloadContext, IDisposable
    {
        public TestDownload(DataContext context) => Assert.NotNull(context.ConnectivityContext);

        public Task<string> DownloadVerbs() => DownloadVerbs(null);

        public Task<string> DownloadVerbs(string source) =>
            Task.FromResult(World.Verbs.TryGetValue(source ?? string.Empty, out string verbs) ? verbs : "[]");

        public void Dispose() => World.Events.Add("download.dispose");
    }

    public class TestFiles : IFileOperationContext
    {
        private readonly string _basePath;

        public TestFiles(string basePath) => _basePath = basePath;

        public Task<IList<IFileElement>> GetChildren(string storeFilePath) => Task.FromResult<IList<IFileElement>>(new List<IFileElement>());

        public Task<byte[]> GetFile(string storeFilePath, string storeFileName) => Task.FromResult<byte[]>(null);

        public Task UploadFile(string localFilePath, string storeFilePath)
        {
            // Records the base path, the store path and the file's text, for example
            // "Backup/…ptb=backup".
            World.Files.Add(_basePath + "/" + storeFilePath + "=" + File.ReadAllText(localFilePath));
            return Task.FromResult(0);
        }
    }

    public class TestEmail : IEmailNotificationContext
    {
        public Task SendNotification(IEnumerable<string> to, IEnumerable<string> cc, string subject, string body)
        {
            // Records the recipients joined by commas and the body; cc and subject are ignored.
            World.Events.Add("mail:" + string.Join(",", to) + ":" + body);
            return Task.FromResult(0);
        }
    }

    [JsonConfiguresAdapter(typeof(TestConnectivityAdapter))]
    public class TestConfigProvider : IJsonAdapterConfigurationProvider
    {
        /// <summary>
        /// Reads the JObject stored under "Test"/"Config" and writes it without whitespace, or
        /// "null" when nothing is stored.
        /// </summary>
        public string GetConfig(IAdapter adapter) =>
            ((ConnectivityAdapter)adapter).GetService<IObjectStore>().TryGetValue("Test", "Config", out JObject config) ? config.ToString(Newtonsoft.Json.Formatting.None) : "null";

        /// <summary>
        /// JObject.Parse throws on text that is not a JSON object, such as "[" in the client
        /// failure test.
        /// </summary>
        public void SetConfig(IAdapter adapter, string configJson) =>
            ((ConnectivityAdapter)adapter).GetService<IObjectStore>().SetValue("Test", "Config", JObject.Parse(configJson));
    }
}
