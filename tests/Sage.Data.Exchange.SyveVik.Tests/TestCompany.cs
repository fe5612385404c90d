// A stand-in company built in a temp folder, the engine's storage, the adapter behind its licence
// check, and a connectivity adapter of the tests' own that serves verbs and keeps uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Factories;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Data.Exchange.SyveVik.Tests
{
    /// <summary>
    /// Builds one company folder with accounts, customers, vendors and transactions, then
    /// initialises the adapter and its data sync app against it. The object must be disposed to
    /// remove the folder.
    /// </summary>
    public sealed class TestCompany : IDisposable
    {
        /// <summary>
        /// Read once per test run, so every fixture date and every test expectation uses the same
        /// day.
        /// </summary>
        public static readonly DateTime Today = DateTime.Today;
        /// <summary>
        /// A new GUID per instance gives each test its own folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly DataExchangeCoreEngine Core;
        public readonly AppAdapter Adapter = new AppAdapter();
        public readonly DataSyncAppService App;
        public readonly TestAdapter Connectivity = new TestAdapter();
        public Account Cash, Sales, Rent;
        public Customer Aldred, Brown;
        public Vendor Baker, Cole;
        public SalesInvoice Invoice;
        public PurchaseInvoice PurchaseInvoice;

        public TestCompany()
        {
            // Static session path, shared by every session; this is why test parallelisation is
            // turned off for the assembly.
            ZenvatoSession.DataPath = Root;
            // The engine's SQLite file sits inside Root, so Dispose removes it along with the
            // company.
            Core = new DataExchangeCoreEngine(new DataExchangeRealServiceProvider(SQLiteStorage.GetNewInstance(Path.Combine(Root, "engine.db"))));
            Directory.CreateDirectory(Path.Combine(Root, "TESTCO"));
            // 25 entries. i = 0..11 are January to December of last year; i = 12 is a MinValue
            // placeholder; i = 13..24 use AddMonths(i - 1), so i = 13 gives January 1 to January
            // 31 of this year. Each To is the next month's start minus one day.
            var periods = Enumerable.Range(0, 25).Select(i => i == 12 ? new JObject { ["From"] = DateTime.MinValue, ["To"] = DateTime.MinValue }
                : new JObject { ["From"] = new DateTime(Today.Year - 1, 1, 1).AddMonths(i > 12 ? i - 1 : i), ["To"] = new DateTime(Today.Year - 1, 1, 1).AddMonths(i > 12 ? i : i + 1).AddDays(-1) });
            // Three age limits of 0, 30 and 9999 days, used by both ledgers; the aging tests read
            // them as Over0 to Over2.
            var ages = new JArray(new JObject { ["Label"] = "Current", ["Days"] = 0 }, new JObject { ["Label"] = "1-30", ["Days"] = 30 }, new JObject { ["Label"] = "Over 30", ["Days"] = 9999 });
            File.WriteAllText(Path.Combine(Root, "TESTCO", "company.json"), new JObject
            {
                ["Guid"] = Guid.NewGuid(), ["CompanyName"] = "Test Co", ["DatabaseName"] = "testco", ["ServerName"] = "local",
                ["Defaults"] = new JObject { ["GeneralLedger"] = new JObject { ["AccountingPeriods"] = new JArray(periods) }, ["Receivables"] = new JObject { ["Ages"] = ages }, ["Payables"] = new JObject { ["Ages"] = ages } }
            }.ToString());

            // Every fixture entity is saved in one session, which is closed before the adapter is
            // initialised.
            Company company = Open();
            CompanyFactories f = company.Factories;
            Cash = Add(f.AccountFactory, a => { a.ID = "1000"; a.Description = "Checking"; a.Classification = AccountClassification.Cash; a.Postings.Add(Posting(500)); });
            Account receivables = Add(f.AccountFactory, a => { a.ID = "1100"; a.Description = "Receivables"; a.Classification = AccountClassification.AccountsReceivable; });
            Sales = Add(f.AccountFactory, a => { a.ID = "4000"; a.Description = "Sales"; a.Classification = AccountClassification.Revenue; a.Postings.Add(Posting(-300)); });
            Add(f.AccountFactory, a => { a.ID = "4100"; a.Description = "Services"; a.Classification = AccountClassification.Revenue; a.Postings.Add(Posting(-50)); });
            Rent = Add(f.AccountFactory, a => { a.ID = "6000"; a.Description = "Rent"; a.Classification = AccountClassification.Expense; a.Postings.Add(Posting(120)); });
            Add(f.AccountFactory, a => { a.ID = "5000"; a.Description = "Materials"; a.Classification = AccountClassification.CostOfSales; a.Postings.Add(Posting(30)); });
            Aldred = Add(f.CustomerFactory, c => { c.ID = "ALDRED"; c.Name = "Aldred Builders"; c.Terms.CreditLimit = 1000; c.WebSiteURL = "aldred.example"; c.Contacts.Add(new Contact { FirstName = "John", LastName = "Smith", IsPrimaryContact = true }); });
            // Inactive, and absent from the customer query's rows.
            Brown = Add(f.CustomerFactory, c => { c.ID = "BROWN"; c.Name = "Brown Ltd"; c.IsInactive = true; });
            Baker = Add(f.VendorFactory, v => { v.ID = "BAKER"; v.Name = "Baker Supplies"; v.Contacts.Add(new Contact { FirstName = "Ann", LastName = "Baker" }); });
            // Renamed by the delta test.
            Cole = Add(f.VendorFactory, v => { v.ID = "COLE"; v.Name = "Cole Haulage"; });
            Add(f.BudgetFactory, b => { b.ID = "BUD"; b.Description = "Budget"; b.Entries.Add(new BudgetAmount { AccountReference = Sales.Key, Date = Today, Value = -400 }); });
            Add(f.SalesTaxCodeFactory, s => { s.ID = "STATE"; s.Description = "State tax"; });
            // Dated 40 days ago and due 10 days ago, so it is overdue.
            Invoice = Add(f.SalesInvoiceFactory, t => { Sold(t, -40, 110); t.AmountDue = 110; t.SalesTaxAmount = 10; t.DateDue = Today.AddDays(-10); t.ApplyToSalesLines.Add(new TransactionLine { Description = "Consulting" }); });
            Add(f.CustomerCreditMemoFactory, t => { Sold(t, -5, 20); t.AmountDue = 20; t.DateDue = Today.AddDays(25); });
            Add(f.ReceiptFactory, t => Sold(t, -2, 50));
            Add(f.AdvanceReceiptFactory, t => { Sold(t, -3, 60); t.AmountRemaining = 60; });
            // The line gets its own GUID so that the vendor credit memo below can point at it
            // through LineReference.
            var timber = new TransactionLine { Key = new EntityReference { Guid = Guid.NewGuid() }, Description = "Timber" };
            PurchaseInvoice = Add(f.PurchaseInvoiceFactory, t => { Bought(t, -20, 200); t.AmountDue = 200; t.DateDue = Today.AddDays(10); t.ApplyToPurchasesLines.Add(timber); });
            Add(f.VendorCreditMemoFactory, t => { Bought(t, -2, 15); t.AmountDue = 15; t.DateDue = Today.AddDays(30); t.ApplyToInvoiceLines.Add(new TransactionLine { PurchaseInvoiceLineReference = new LineReference<PurchaseInvoice> { Guid = timber.Key.Guid } }); });
            Add(f.PaymentFactory, t => { Bought(t, -1, 75); t.Memo = "Fuel"; });
            Add(f.AdvancePaymentFactory, t => { Bought(t, -4, 80); t.AmountRemaining = 80; });
            company.Close();

            Adapter.Initialise(Core);
            // Exactly one DataSyncAppService is expected; Single throws otherwise.
            App = Adapter.GetAppServices().OfType<DataSyncAppService>().Single();
            // What OnInitialise does after the licence check
            App.GetExtractor().GetType().GetMethod("Initialise").Invoke(App.GetExtractor(), null);
            ((DataSyncVerbWriter)App.GetVerbWriter()).Initialise();
            Config config = Adapter.GetConfig();
            // Data sync is switched on and saved once the services are initialised.
            config.DataSources[0].UseDataSync = true;
            Adapter.SaveConfig(config, true);
        }

        /// <summary>
        /// Single: the app is expected to expose exactly one dataset.
        /// </summary>
        public IDataset Dataset => App.GetDatasets().Single();

        public string CompanyPath => Path.Combine(Root, "TESTCO");

        /// <summary>
        /// Every call opens a new session on the only company under Root; the caller must close it.
        /// </summary>
        public Company Open()
        {
            var session = new ZenvatoSession();
            return session.Open(session.CompanyList().Single(), true);
        }

        /// <summary>
        /// Opens, loads the whole list, closes, and returns the entities for reading after the
        /// company is closed.
        /// </summary>
        public List<T> All<T, TList>(Func<CompanyFactories, Factory<T, TList>> factory) where T : Entity, new() where TList : EntityList<T>, new()
        {
            Company company = Open();
            TList list = factory(company.Factories).List();
            list.Load();
            company.Close();
            return list.ToList();
        }

        /// <summary>
        /// Loads one entity by key, applies the change and saves it, all in its own session.
        /// </summary>
        public void Change<T, TList>(Func<CompanyFactories, Factory<T, TList>> factory, EntityReference<T> key, Action<T> set) where T : Entity, new() where TList : EntityList<T>, new()
        {
            Company company = Open();
            T entity = factory(company.Factories).Load(key);
            set(entity);
            entity.Save();
            company.Close();
        }

        public void Apply(string verb, JObject payload)
        {
            // The verb is looked up by exact name; Single throws if no verb type, or more than
            // one, matches.
            App.GetVerbWriter().GetVerbTypes().Single(v => v.Verb == verb).Apply(new VerbDataContext(Core, Connectivity, Dataset), payload);
        }

        /// <summary>The rows of a query run on the company, as JSON objects.</summary>
        public JArray Run(IDataQuery query, QueryDeltaState state = null)
        {
            var rows = new JArray();
            // A null state becomes a fresh QueryDeltaState, which the delta test uses as a full
            // run.
            using (IDataReader reader = query.Run(new DataContext(null, Connectivity, Dataset), state ?? new QueryDeltaState()))
            {
                while (reader.Read())
                {
                    object[] values = reader.GetValues();
                    // Values line up with the schema properties by index; null values are kept as
                    // JSON null.
                    rows.Add(new JObject(reader.Schema.Properties.Select((p, i) => new JProperty(p.Name, values[i] == null ? null : JToken.FromObject(values[i])))));
                }
            }
            return rows;
        }

        public void Dispose()
        {
            // The engine is disposed before the folder holding its database file is deleted.
            Core.Dispose();
            Directory.Delete(Root, true);
        }

        private static AccountPosting Posting(decimal amount) => new AccountPosting { Date = Today, Amount = amount };

        /// <summary>
        /// Every customer transaction goes to Aldred, dated relative to Today, with its class name
        /// as reference.
        /// </summary>
        private void Sold<T>(CustomerTransaction<T> t, int days, decimal amount) where T : Transaction<T>
        {
            t.CustomerReference = Aldred.Key;
            t.Date = Today.AddDays(days);
            t.Amount = amount;
            t.ReferenceNumber = t.GetType().Name;
        }

        /// <summary>
        /// Same as Sold, but for Baker.
        /// </summary>
        private void Bought<T>(VendorTransaction<T> t, int days, decimal amount) where T : Transaction<T>
        {
            t.VendorReference = Baker.Key;
            t.Date = Today.AddDays(days);
            t.Amount = amount;
            t.ReferenceNumber = t.GetType().Name;
        }

        /// <summary>
        /// Create, fill, save and return the entity, so the tests can use its Key.
        /// </summary>
        private static T Add<T, TList>(Factory<T, TList> factory, Action<T> set) where T : Entity, new() where TList : EntityList<T>, new()
        {
            T entity = factory.Create();
            set(entity);
            entity.Save();
            return entity;
        }
    }

    /// <summary>Serves the verbs of its inboxes and a JPG for each artefact, and keeps the uploaded results.</summary>
    public class TestAdapter : IConnectivityAdapter, IDataSyncDownloadContext, IDataSyncUploadContext, IFileOperationContext
    {
        /// <summary>
        /// Verb arrays keyed by source; an empty string stands for the default source.
        /// </summary>
        public readonly Dictionary<string, JArray> Inbox = new Dictionary<string, JArray>();
        public readonly List<IResult> Uploaded = new List<IResult>();

        public string Id => "Test";

        /// <summary>
        /// One object serves as the download, upload and file contexts.
        /// </summary>
        public Task<IDataSyncDownloadContext> CreateDownload(DataContext context) => Task.FromResult<IDataSyncDownloadContext>(this);
        public Task<IDataSyncUploadContext> CreateUpload(DataContext context) => Task.FromResult<IDataSyncUploadContext>(this);
        public Task<IFileOperationContext> CreateFileOperation(IDataset dataset, string basePath) => Task.FromResult<IFileOperationContext>(this);
        public Task<IConnectivityManagementContext> CreateConnectivityManagement(DataContext context) => Task.FromResult<IConnectivityManagementContext>(null);
        public Task<IEmailNotificationContext> CreateEmailNotificationContext(IDataset dataset) => Task.FromResult<IEmailNotificationContext>(null);
        public Task Reset(DataContext context, ResetType resetType) => Task.FromResult(0);

        public Task<string> DownloadVerbs() => DownloadVerbs("");

        public Task<string> DownloadVerbs(string source)
        {
            // Each inbox is served once and then removed; a source with no inbox yields "[]", and
            // null is treated as "".
            string verbs = Inbox.TryGetValue(source ?? "", out JArray inbox) ? inbox.ToString() : "[]";
            Inbox.Remove(source ?? "");
            return Task.FromResult(verbs);
        }

        public Task UploadResults(IEnumerable<IResult> results)
        {
            // Each result is recorded before its OnUploadComplete is called.
            foreach (IResult result in results)
            {
                Uploaded.Add(result);
                result.OnUploadComplete();
            }
            return Task.FromResult(0);
        }

        public Task Complete() => Task.FromResult(0);
        public Task<IList<IFileElement>> GetChildren(string storeFilePath) => Task.FromResult<IList<IFileElement>>(new List<IFileElement>());
        /// <summary>
        /// The same three bytes are returned for any path and name.
        /// </summary>
        public Task<byte[]> GetFile(string storeFilePath, string storeFileName) => Task.FromResult(new byte[] { 0xFF, 0xD8, 0xFF });
        /// <summary>
        /// Uploaded files are discarded.
        /// </summary>
        public Task UploadFile(string localFilePath, string storeFilePath) => Task.FromResult(0);
    }
}
