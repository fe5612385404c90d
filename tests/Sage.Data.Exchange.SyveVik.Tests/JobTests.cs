/*
 * Tests the SyveVik app's data sync, verb download, verb backlog and config handling through the
 * data exchange engine. Sync runs each extractor query on the company and hands every result to
 * the connectivity, which keeps them in Uploaded. Download reads verbs from the connectivity's
 * Inbox, keyed by queue name, applies them to the company and reports a VerbResult for each verb
 * through Uploaded. Tests check Uploaded and read the company's records back with All. Each test
 * owns a TestCompany and disposes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik.Verbs;
using Sage.Zenvato.API;
using Xunit;

namespace Sage.Data.Exchange.SyveVik.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The envelope a downloaded verb arrives in: its name, a new id, and the payload it
        /// applies.
        /// </summary>
        private static JObject Verb(string name, JObject payload) => new JObject { ["verb"] = name, ["id"] = Guid.NewGuid(), ["payload"] = payload };

        /// <summary>
        /// Runs the DataSync engine's download, then keeps only the verb results from everything
        /// uploaded.
        /// </summary>
        private static async Task<List<VerbResult>> Download(TestCompany c)
        {
            await ((DataSyncEngine)c.Core.GetInitialisedEngine("DataSync")).Download(c.App, c.Dataset, c.Connectivity);
            return c.Connectivity.Uploaded.OfType<VerbResult>().ToList();
        }

        [Fact]
        public void TheProgramsOwnStartIsRefusedAtTheSessionsApplicationKey()
        {
            using (var c = new TestCompany())
            {
                // Asking for the base DataSyncAppService for this app throws; the
                // UnauthorizedAccessException is wrapped in an AggregateException.
                var ex = Assert.Throws<AggregateException>(() => c.Core.GetInitialisedAppService(typeof(Sage.Data.Exchange.DataSyncAppService), "SyveVik"));
                Assert.IsType<UnauthorizedAccessException>(ex.InnerException);
            }
        }

        [Fact]
        public async Task SyncUploadsEveryResourceFromTheCompanyThenTheRowsThatVanished()
        {
            using (var c = new TestCompany())
            {
                var sync = (DataSyncEngine)c.Core.GetInitialisedEngine("DataSync");
                await sync.Sync(c.App, c.Dataset, c.Connectivity);

                // Zip pairs each query with the upload at the same position, so uploads must come
                // in query order; rows are keyed by query name.
                var rows = c.App.GetExtractor().GetQueries().Zip(c.Connectivity.Uploaded.Cast<IDataQueryResult>(),
                    (q, r) => new { q.Name, Schema = r.Schema.Name, Rows = JArray.Parse(r.NewJsonArray) }).ToDictionary(x => x.Name);
                // Monthly rows span 12 months plus the current month's number. In March, for
                // example, months is 15, revenue expects 60 rows and expense 45.
                int months = 12 + TestCompany.Today.Month;
                var expected = new Dictionary<string, int>
                {
                    ["checkForReset"] = 0, ["account"] = 6, ["accountGroup"] = 14, ["actual"] = 12, ["accountStatus"] = 5, ["bank"] = 1,
                    ["budget"] = 0, ["chartOfAccounts"] = 1, ["communication"] = 0, ["company"] = 1, ["cost"] = 0, ["contact"] = 2,
                    ["customer"] = 1, ["division"] = 0, ["note"] = 0, ["period"] = 26, ["project"] = 0, ["setting"] = 0, ["salesTaxCode"] = 2,
                    ["supplier"] = 3, ["transaction"] = 0, ["trxAdvancePayment"] = 1, ["trxAdvanceReceipt"] = 1, ["trxPayment"] = 1,
                    ["trxPurchaseInvoice"] = 1, ["trxReceipt"] = 1, ["trxSalesInvoice"] = 1, ["receivable"] = 36, ["receivableAccount"] = 9,
                    ["receivableTransaction"] = 3, ["payable"] = 36, ["payableAccount"] = 9, ["payableTransaction"] = 3,
                    ["revenue"] = 4 * months, ["expense"] = 3 * months, ["profitLoss"] = 5
                };
                Assert.Equal(expected, rows.ToDictionary(x => x.Key, x => x.Value.Rows.Count));
                // Sales invoices are uploaded under the shared "transaction" schema.
                Assert.Equal("transaction", rows["trxSalesInvoice"].Schema);

                Assert.Equal(500m, (decimal)rows["account"].Rows.Single(r => (string)r["code"] == "1000")["balance"]);
                Assert.Equal(30m, (decimal)rows["customer"].Rows[0]["financial.balance"]);
                Assert.Equal("John Smith", (string)rows["contact"].Rows[0]["name"]);
                JToken invoice = rows["trxSalesInvoice"].Rows[0];
                Assert.Equal(new object[] { "SalesInvoice", "Consulting", 100m, c.Aldred.Key.Guid.ToString() },
                    new object[] { (string)invoice["type"], (string)invoice["description"], (decimal)invoice["netAmount"], (string)invoice["linkId"] });
                // Receivable transactions arrive in this order with their overdue days: the
                // invoice is 10 days overdue.
                Assert.Equal(new[] { "SalesInvoice:10", "SalesReceiptOnAccount:3", "SalesCredit:0" },
                    rows["receivableTransaction"].Rows.Select(r => r["type"] + ":" + r["overdueDays"]));
                JToken credit = rows["payableTransaction"].Rows.Single(r => (string)r["type"] == "PurchaseCredit");
                // The purchase credit is linked back to the purchase invoice it was raised
                // against.
                Assert.Equal("PurchaseInvoice " + c.PurchaseInvoice.Key.Guid, credit["originatorType"] + " " + credit["originatorId"]);
                Assert.Contains(rows["revenue"].Rows, r => (string)r["code"] == "Chartofaccounts1" && (decimal)r["amount"] == 300m);
                Assert.Contains(rows["revenue"].Rows, r => (string)r["code"] == "Budget" && (decimal)r["amount"] == 400m);
                Assert.Equal(new[] { 350m, 150m, 200m, 30m, 105m }, rows["profitLoss"].Rows.Select(r => (decimal)r["amount"]));

                // Setting the invoice's amount due to 0 takes it out of the open receivables
                // before the second sync.
                c.Change(f => f.SalesInvoiceFactory, c.Invoice.Key, x => x.AmountDue = 0);
                c.Connectivity.Uploaded.Clear();
                await sync.Sync(c.App, c.Dataset, c.Connectivity);

                // Upload 29 is the receivableTransaction result, as the next assertion checks. Its
                // existing rows mark row 3 as deleted.
                var changed = JArray.Parse(((IDataQueryResult)c.Connectivity.Uploaded[29]).ExistingJsonArray);
                Assert.Equal("receivableTransaction", ((IDataQueryResult)c.Connectivity.Uploaded[29]).Schema.Name);
                Assert.Equal("True", (string)changed.Single(r => (string)r["id"] == "3")["isDeleted"]);
                // The data source keeps the last receivable transaction count, which is now 2
                // after the change.
                Assert.Equal(2, c.Adapter.GetConfig().DataSources[0].LastReceivableTransactionCount);
            }
        }

        [Fact]
        public async Task DownloadedVerbsChangeTheCompanyAsTheirPayloadsSay()
        {
            using (var c = new TestCompany())
            {
                Guid newCustomer = Guid.NewGuid();
                Guid john = c.Aldred.Contacts[0].Key.Guid, ann = c.Baker.Contacts[0].Key.Guid;
                // The "" queue carries customer, supplier and contact verbs. Transactions go on
                // the separate "Approvals.Transactions" queue, so this test takes both queues.
                c.Connectivity.Inbox[""] = new JArray(
                    Verb("postcustomer", new JObject { ["id"] = newCustomer, ["code"] = "NEWCO", ["description"] = "New Co", ["social"] = new JObject { ["website"] = "newco.example" } }),
                    Verb("patchcustomer", new JObject { ["id"] = c.Aldred.Key.Guid, ["social.website"] = "aldred.example/home" }),
                    Verb("deletecustomer", new JObject { ["id"] = c.Brown.Key.Guid }),
                    Verb("postsupplier", new JObject { ["id"] = Guid.NewGuid(), ["code"] = "NEWSUP", ["description"] = "New Supplies" }),
                    Verb("patchsupplier", new JObject { ["id"] = c.Baker.Key.Guid, ["social"] = new JObject { ["website"] = "baker.example" } }),
                    Verb("deletesupplier", new JObject { ["id"] = c.Cole.Key.Guid }),
                    Verb("postcontact", new JObject { ["id"] = Guid.NewGuid(), ["linkId"] = newCustomer, ["linkType"] = "customer", ["name"] = "Dr. Jane Q. Public", ["email"] = "jane@newco.example", ["telephone"] = "555-0100" }),
                    Verb("patchcontact", new JObject { ["id"] = john, ["linkId"] = c.Aldred.Key.Guid, ["linkType"] = "customer", ["name"] = "John Smyth", ["jobRole"] = "Owner", ["address"] = new JObject { ["city"] = "Leeds" } }),
                    Verb("deletecontact", new JObject { ["id"] = ann, ["linkId"] = c.Baker.Key.Guid, ["linkType"] = "supplier" }));
                c.Connectivity.Inbox["Approvals.Transactions"] = new JArray(Verb("posttransaction", new JObject
                {
                    ["type"] = "BankPayment", ["linkId"] = c.Cash.Key.Guid, ["linkType"] = "bank", ["accountId"] = c.Rent.Key.Guid, ["supplierId"] = c.Baker.Key.Guid,
                    ["date"] = TestCompany.Today, ["created"] = TestCompany.Today, ["reference"] = "R-1", ["description"] = "Van hire", ["netAmount"] = 42.5m
                }));

                // Nine verbs from the default queue plus one transaction give ten results.
                List<VerbResult> results = await Download(c);

                Assert.Equal(10, results.Count);
                // The message names the verb and its messages, so a failed verb is easy to spot.
                Assert.All(results, r => Assert.True(r.State == VerbState.Succeeded, r.Schema.Name + ": " + string.Join(" ", r.Messages.Select(m => m.Message))));
                List<Customer> customers = c.All(f => f.CustomerFactory);
                Customer newCo = customers.Single(x => x.ID == "NEWCO");
                Assert.Equal(newCo.Key.Guid, results.Single(r => r.Schema.Name == "postcustomer").CreatedObjectId);
                // Brown was deleted and NEWCO was added.
                Assert.Equal(new[] { "ALDRED", "NEWCO" }, customers.Select(x => x.ID).OrderBy(x => x));
                // The website is accepted both as a nested social object and as a flat
                // "social.website" key.
                Assert.Equal(new[] { "newco.example", "aldred.example/home" }, new[] { newCo.WebSiteURL, customers.Single(x => x.ID == "ALDRED").WebSiteURL });
                Contact jane = newCo.Contacts.Single();
                // "Dr. Jane Q. Public" becomes empty prefix, first name Jane, empty middle initial
                // and last name Public.
                Assert.Equal("|Jane||Public|jane@newco.example|555-0100", string.Join("|", jane.Prefix, jane.FirstName, jane.MiddleInitial, jane.LastName, jane.Email, jane.PhoneNumbers[0].Number));
                Contact smyth = customers.Single(x => x.ID == "ALDRED").Contacts.Single();
                Assert.Equal("John|Smyth|Owner|Leeds", string.Join("|", smyth.FirstName, smyth.LastName, smyth.Title, smyth.Address.City));

                List<Vendor> vendors = c.All(f => f.VendorFactory);
                Assert.Equal(new[] { "BAKER", "NEWSUP" }, vendors.Select(x => x.ID).OrderBy(x => x));
                Vendor baker = vendors.Single(x => x.ID == "BAKER");
                Assert.Equal("baker.example", baker.WebSiteURL);
                // Deleting Ann left Baker with no contacts.
                Assert.Empty(baker.Contacts);

                Payment payment = c.All(f => f.PaymentFactory).Single(x => x.ReferenceNumber == "R-1");
                TransactionLine line = payment.ExpenseLines.Single();
                // The payment takes the supplier's name "Baker Supplies" for its address; the net
                // amount and description become its one expense line.
                Assert.Equal(new object[] { c.Cash.Key.Guid, c.Baker.Key.Guid, "Baker Supplies", c.Rent.Key.Guid, "Van hire", 42.5m },
                    new object[] { payment.AccountReference.Guid, payment.VendorReference.Guid, payment.MainAddress.Name, line.AccountReference.Guid, line.Description, line.Amount });
                // Posting the transaction also writes one .jpg attachment under a folder named
                // after the payment's key.
                Assert.Single(Directory.GetFiles(Path.Combine(c.CompanyPath, "Attachments", payment.Key.Guid.ToString()), "*.jpg"));
            }
        }

        [Fact]
        public async Task AVerbWithABadPayloadFailsWithItsMessage()
        {
            using (var c = new TestCompany())
            {
                // The contact id is new, so there is nothing to update; the customer id with a
                // suffix cannot be parsed as a Guid.
                c.Connectivity.Inbox[""] = new JArray(
                    Verb("patchcontact", new JObject { ["id"] = Guid.NewGuid(), ["linkId"] = c.Aldred.Key.Guid, ["linkType"] = "customer", ["name"] = "Nobody" }),
                    Verb("patchcustomer", new JObject { ["id"] = c.Aldred.Key.Guid + "-AND-MORE", ["social.website"] = "changed.example" }));

                List<VerbResult> results = await Download(c);

                Assert.All(results, r => Assert.Equal(VerbState.Failed, r.State));
                Assert.Equal("The contact to update was not found.", results[0].Messages.Single().Message);
                Assert.Contains("Guid", results[1].Messages.Single().Message);
                // The failed patch left the original website in place.
                Assert.Equal("aldred.example", c.All(f => f.CustomerFactory).Single(x => x.ID == "ALDRED").WebSiteURL);
            }
        }

        [Fact]
        public async Task AVerbForACompanyThatCannotBeOpenedWaitsForTheBacklogReplay()
        {
            using (var c = new TestCompany())
            {
                string companyFile = Path.Combine(c.CompanyPath, "company.json");
                // With company.json moved away the company cannot be opened. The verb is still
                // reported as Succeeded, and it is queued for the dataset in VerbRepository.
                File.Move(companyFile, companyFile + ".away");
                c.Connectivity.Inbox[""] = new JArray(Verb("postcustomer", new JObject { ["id"] = Guid.NewGuid(), ["code"] = "LATER", ["description"] = "Later Ltd" }));

                Assert.Equal(VerbState.Succeeded, (await Download(c)).Single().State);
                var queue = new VerbRepository(c.Dataset.Identifier, c.CompanyPath);
                Assert.Equal(1, queue.Count);

                File.Move(companyFile + ".away", companyFile);
                // Putting the file back is not enough: the customer appears only after the backlog
                // is replayed.
                Assert.DoesNotContain(c.All(f => f.CustomerFactory), x => x.ID == "LATER");
                // The private backlog check is called by reflection to replay the queue; it
                // empties the queue and applies the verb.
                typeof(DataSyncAppService).GetMethod("CheckApplyVerbsBacklog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c.App, null);

                Assert.Equal(0, queue.Count);
                Assert.Contains(c.All(f => f.CustomerFactory), x => x.ID == "LATER");
            }
        }

        [Fact]
        public void TheConfigIsKeptAsJsonAndTheDatasetsFollowItsSwitches()
        {
            using (var c = new TestCompany())
            {
                // The backup service is taken from the same adapter, so it reads the same saved
                // config.
                var backup = c.Adapter.GetAppServices().OfType<Sage.Data.Exchange.BackupAppService>().Single();
                var store = c.Core.GetService<IObjectStore>();
                Config config = c.Adapter.GetConfig();
                string identifier = config.DataSources.Single().Identifier;
                config.DataSources[0].DataRefreshInterval = TimeSpan.FromMinutes(15);
                c.Adapter.SaveConfig(config, false);

                // Saving a refresh interval stores a scheduled task keyed by service type,
                // identifier, "DataRefresh" and index 0, with the interval written as "00:15:00".
                Assert.True(store.TryGetValue(PersistentScheduledTask.StoreDomain, "Sage.Data.Exchange.SyveVik.DataSyncAppService#" + identifier + "#DataRefresh#0", out JObject task));
                Assert.Equal("00:15:00", (string)task["Interval"]);

                config.DataSources[0].UseDataSync = false;
                config.DataSources[0].UseBackup = true;
                c.Adapter.SaveConfig(config, true);

                // The config is kept as JSON in the object store under
                // "SyveVikAppAdapter"/"Config", with camel-case names.
                Assert.True(store.TryGetValue("SyveVikAppAdapter", "Config", out JObject json));
                JToken saved = json["dataSources"].Single();
                Assert.Equal(new object[] { identifier, "Test Co", false, true }, new object[] { (string)saved["identifier"], (string)saved["name"], (bool)saved["useDataSync"], (bool)saved["useBackup"] });
                // With UseDataSync off the sync service lists no datasets, while the backup
                // service now lists this one.
                Assert.Empty(c.App.GetDatasets());
                Assert.Equal("Test Co", backup.GetDatasets().Single().Name);
            }
        }
    }
}
