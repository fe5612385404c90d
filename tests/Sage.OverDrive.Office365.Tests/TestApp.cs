// A small app adapter of the tests' own (the engine finds it in the test folder): a company of a few
// resources whose rows the tests set, and one verb that adds a customer.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.OverDrive.Office365.Tests
{
    /// <summary>
    /// The state is static and shared by every test, and the assembly-wide setting that turns off
    /// parallel tests keeps one test from overwriting another's dataset and rows.
    /// </summary>
    public static class Company
    {
        public static Dataset Dataset;

        /// <summary>
        /// Rows (id, name, isDeleted) by resource
        /// </summary>
        public static Dictionary<string, List<object[]>> Rows = new Dictionary<string, List<object[]>>();
    }

    public class TestAppAdapter : AppAdapter
    {
        protected override string OnGetId() => "TestApp";

        protected override IEnumerable<AppService> OnGetAppServices() => new[] { new TestSyncService(this) };
    }

    public class TestSyncService : DataSyncAppService
    {
        public TestSyncService(AppAdapter appAdapter) : base(appAdapter) { }

        protected override string OnGetId() => "TestApp.DataSync";
        protected override string OnGetName() => "Test";
        protected override string OnGetDescription() => "Test";
        /// <summary>
        /// The engine sees whichever dataset the current test last set.
        /// </summary>
        protected override IEnumerable<IDataset> OnGetDatasets() => new[] { Company.Dataset };
        /// <summary>
        /// This id matches the connectivity adapter that Office365Tests resolves from the engine.
        /// </summary>
        protected override string OnGetConnectivityAdapter(IDataset dataset) => "Sage.Data.Exchange.GraphExcelAPI";
        protected override IDataSyncExtractor OnGetExtractor() => new Extractor(this);
        protected override IDataSyncVerbWriter OnGetVerbWriter() => new VerbWriter();
        protected override AdapterCapabilities OnGetCapabilities() => AdapterCapabilities.Bidirectional;

        private class Extractor : DataSyncExtractor<TestSyncService>
        {
            public Extractor(TestSyncService appService) : base(appService) { }

            /// <summary>
            /// One query per key in Rows, so each key becomes a resource.
            /// </summary>
            protected override IEnumerable<IDataQuery> OnGetQueries() => Company.Rows.Keys.Select(name => new Query(name)).ToList();
        }

        private class VerbWriter : IDataSyncVerbWriter
        {
            public IEnumerable<IVerbType> GetVerbTypes() => new[] { new PostCustomer() };
        }
    }

    public class PostCustomer : VerbType
    {
        protected override string OnGetVerb() => "postcustomer";
        protected override string OnGetDescription() => "Adds a customer";

        protected override void OnApply(VerbDataContext context, JObject payload)
        {
            // The customer key must exist in Rows or this throws. The payload's id and name become
            // a new row that is not deleted.
            Company.Rows["customer"].Add(new object[] { (string)payload["id"], (string)payload["name"], false });
            // A new Guid, unrelated to the id in the payload.
            context.LastCreatedId = Guid.NewGuid();
        }
    }

    public class Query : IDataQuery, IDataReader
    {
        /// <summary>
        /// -1 before the first Read, so the first Read moves to row 0.
        /// </summary>
        private int _row = -1;

        public Query(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public IDataSyncAppService Adapter => null;
        public string Description => null;
        public bool Hidden => false;
        public string Formatter => null;
        public DataFormatting Formatting => DataFormatting.None;
        public DataQueryCapabilities Capabilities => DataQueryCapabilities.None;
        public bool IsSubQueryOnly => false;
        public IEnumerable<string> Tags => new string[0];

        /// <summary>
        /// The columns id, name and isDeleted are in the same order as the object arrays in Rows,
        /// and id is the key.
        /// </summary>
        public ObjectSchema Schema => new ObjectSchema
        {
            Name = Name,
            Key = new PropertySchema("id", typeof(string)),
            Properties = new[] { new PropertySchema("id", typeof(string)), new PropertySchema("name", typeof(string)), new PropertySchema("isDeleted", typeof(bool)) }
        };

        /// <summary>
        /// Every run returns a fresh reader at row -1, and stateBefore is ignored, so every run
        /// yields all rows.
        /// </summary>
        public IDataReader Run(DataContext context, QueryDeltaState stateBefore = null) => new Query(Name);

        /// <summary>
        /// Reads the live list. For example, with two rows Read returns true, true, then false.
        /// </summary>
        public bool Read() => ++_row < Company.Rows[Name].Count;

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public object[] GetValues() => Company.Rows[Name][_row];

        public void Dispose() { }
    }
}
