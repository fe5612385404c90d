/*
 * Each test builds a fresh company through TestCompany, drives it through queries, verbs or
 * helpers, and checks the resulting rows, entities, config or files. The `using` block disposes
 * the company, which deletes its temporary folder. Query rows come back as JSON objects from
 * TestCompany.Run. Verbs are applied through TestCompany.Apply. The name parser and the verb queue
 * are exercised directly, without going through the app.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.SyveVik.Queries;
using Sage.Data.Exchange.SyveVik.Verbs;
using Sage.Zenvato.API;
using Xunit;

namespace Sage.Data.Exchange.SyveVik.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ADeltaRunReadsOnlyWhatWasSavedAfterTheLastRun()
        {
            using (var c = new TestCompany())
            {
                // The state is taken before the vendor is changed, so only that save falls after
                // it; the sleep keeps the save time strictly later than the recorded time.
                var state = new QueryDeltaState { Value = DateTime.Now.ToString("o") };
                Thread.Sleep(20);
                c.Change(f => f.VendorFactory, c.Cole.Key, x => x.Name = "Cole Transport");

                // A full run with no state lists only ALDRED, even though BROWN also exists,
                // marked inactive in the fixture.
                Assert.Equal(new[] { "ALDRED" }, c.Run(new CustomerQuery(c.App)).Select(r => (string)r["code"]));
                // No customer was saved after the state, so the delta run returns no rows.
                Assert.Empty(c.Run(new CustomerQuery(c.App), state));
                Assert.Equal(new[] { "Cole Transport" }, c.Run(new SupplierQuery(c.App), state).Select(r => (string)r["description"]));
                // A full run still returns every supplier row, with the renamed vendor's new
                // description and an extra "Misc Expense" row first.
                Assert.Equal(new[] { "Misc Expense", "Baker Supplies", "Cole Transport" }, c.Run(new SupplierQuery(c.App)).Select(r => (string)r["description"]));
            }
        }

        /// <summary>
        /// The first two cases keep or grow the count, so nothing is deleted; going from 5 to 3
        /// reports ids 4 and 5 as deleted.
        /// </summary>
        [Theory]
        [InlineData(0, 3, "")]
        [InlineData(3, 5, "")]
        [InlineData(5, 3, "4,5")]
        public void TheRowsPastThisRunsCountAreDeleted(int lastCount, int count, string deletedIds)
        {
            using (var c = new TestCompany())
            {
                Config config = c.Adapter.GetConfig();
                config.DataSources[0].LastPayableTransactionCount = lastCount;
                // The previous count is saved before the company is opened and the helper runs.
                c.Adapter.SaveConfig(config, true);
                Company company = c.Open();

                var rows = CommonDeleteRowsHelper<PayableReceivableTransactionView>.CreateDeletedTransactionViews(company, c.App, count, CommonDeleteRowsTransactionType.PayableTransaction);

                company.Close();
                // A returned row not flagged deleted gets a "?" suffix, so it fails the match
                // instead of passing unnoticed.
                Assert.Equal(deletedIds, string.Join(",", rows.Select(r => r.Id + (r.IsDeleted == "True" ? "" : "?"))));
                // This run's count is stored as the new last count.
                Assert.Equal(count, c.Adapter.GetConfig().DataSources[0].LastPayableTransactionCount);
            }
        }

        [Fact]
        public void ACustomerIsCutToItsFieldLengthsAndADuplicateCodeMapsToTheExistingCustomer()
        {
            using (var c = new TestCompany())
            {
                Guid first = Guid.NewGuid(), second = Guid.NewGuid();
                // The 25-character code and the 45-character description exceed the customer field
                // lengths.
                c.Apply("postcustomer", new JObject { ["id"] = first, ["code"] = "ABCDEFGHIJKLMNOPQRSTUVWXY", ["description"] = new string('n', 45) });
                // Cut to 20 characters, this code equals the first customer's code.
                c.Apply("postcustomer", new JObject { ["id"] = second, ["code"] = "ABCDEFGHIJKLMNOPQRST-2", ["description"] = "Another" });

                // Single proves that the second post created no new customer.
                Customer created = c.All(f => f.CustomerFactory).Single(x => x.ID.StartsWith("ABC"));
                // 25 characters cut to 20: "ABCDEFGHIJKLMNOPQRSTUVWXY" becomes
                // "ABCDEFGHIJKLMNOPQRST".
                Assert.Equal("ABCDEFGHIJKLMNOPQRST", created.ID);
                Assert.Equal(39, created.Name.Length);
                // The second payload's id is mapped to the key of the customer the first payload
                // created.
                Assert.Equal(created.Key.Guid, new GuidMappingsHelper(c.CompanyPath).PopEntry(second));
            }
        }

        [Fact]
        public void AnExpensePostedWithoutAFileServiceIsSavedWithoutAnAttachment()
        {
            using (var c = new TestCompany())
            {
                // The supplier id matches no vendor, and TestAdapter never supplies a file for
                // this post.
                c.Apply("posttransaction", new JObject { ["type"] = "CashPayment", ["linkId"] = c.Cash.Key.Guid, ["accountId"] = c.Rent.Key.Guid, ["supplierId"] = "NO-SUPPLIER", ["reference"] = "R-2", ["netAmount"] = 9m });

                Payment payment = c.All(f => f.PaymentFactory).Single(x => x.ReferenceNumber == "R-2");
                // The payment gets a fixed payee name and an "Expense" line carrying the full net
                // amount of 9.
                Assert.Equal("Office 365 Payment|Expense|9", string.Join("|", payment.MainAddress.Name, payment.ExpenseLines.Single().Description, payment.ExpenseLines.Single().Amount));
                // No Attachments folder is created under the company path.
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(c.CompanyPath, "Attachments")));
            }
        }

        /// <summary>
        /// Prefix periods and the suffix's trailing period are dropped from the parts; "van" is
        /// dropped; "Ann" is cut to the initial "A"; runs of spaces collapse; a single word becomes
        /// the first name, and the full name then keeps a trailing space.
        /// </summary>
        [Theory]
        [InlineData("Dr. Jane Q. Public, Jr.", "Dr|Jane|Q|Public|Jr", "Dr. Jane Q. Public, Jr")]
        [InlineData("Cher", "|Cher|||", "Cher ")]
        [InlineData("Mary Ann van Dyke", "|Mary|A|Dyke|", "Mary A. Dyke")]
        [InlineData("  john   smith III ", "|john||smith|III", "john smith, III")]
        public void AContactNameIsSplitIntoItsParts(string name, string parts, string fullName)
        {
            var parser = new StandardNameParser();
            parser.Parse(name);
            Assert.Equal(parts, string.Join("|", parser.Prefix, parser.FirstName, parser.MiddleInitial, parser.LastName, parser.Suffix));
            Assert.Equal(fullName, parser.GetFullName());
        }

        [Fact]
        public void PeriodsFollowTheFinancialYearsOfTheCompany()
        {
            using (var c = new TestCompany())
            {
                Company company = c.Open();
                var periods = PeriodHelper.GetFullList(company);
                var lastYear = PeriodHelper.GetLastYearPeriodList(company);
                company.Close();

                // The fixture writes its periods from January of last year.
                int year = TestCompany.Today.Year - 1;
                // The count covers the 24 months written by TestCompany plus summary periods;
                // index 12 is last year's summary, which follows its twelve months.
                Assert.Equal(26, periods.Count);
                Assert.Equal(new[] { $"({year},1)", $"Month 1, {new DateTime(year, 1, 1):MMMM} {year}" }, new[] { periods[0].Id, periods[0].Name });
                PeriodView summary = periods[12];
                Assert.Equal(new object[] { $"({year},0)", $"Financial Year {year}", new DateTime(year, 1, 1), new DateTime(year, 12, 31) },
                    new object[] { summary.Id, summary.Name, summary.GetStartDate(), summary.GetEndDate() });
                // Last year's list holds only its 12 months, with no summary, and its last month
                // starts no later than today.
                Assert.Equal(12, lastYear.Count);
                Assert.True(lastYear.Last().GetStartDate() <= TestCompany.Today && !lastYear.Any(p => p.IsSummaryPeriod));
            }
        }

        [Fact]
        public void OpenItemsAreAgedIntoTheBracketsOfTheirDaysOverdue()
        {
            using (var c = new TestCompany())
            {
                // Collapses one account's bracket rows to "Period=overdue/balance" items, in row
                // order.
                string Overdue(JArray rows, string description) =>
                    string.Join(",", rows.Where(r => (string)r["description"] == description).Select(r => r["Period"] + "=" + (decimal)r["overdue"] + "/" + (decimal)r["balance"]));

                // The brackets add up to the balance: -20 + 50 + 0 = 30. Those figures match the
                // fixture: the 20 credit memo is due in 25 days, so it is current, and the 110
                // invoice, overdue 10 days, less the 60 advance receipt leaves 50.
                Assert.Equal("Over0=-20/30,Over1=50/30,Over2=0/30", Overdue(c.Run(new ReceivableAccountQuery(c.App)), "Aldred Builders"));
                // Payables: 200 - 15 due later = 185 current, the 80 advance payment = -80, and
                // 185 - 80 = 105.
                Assert.Equal("Over0=185/105,Over1=-80/105,Over2=0/105", Overdue(c.Run(new PayableAccountQuery(c.App)), "Baker Supplies"));
                JArray receivable = c.Run(new ReceivableQuery(c.App));
                Assert.Equal(new[] { -20m, 50m, 0m }, receivable.Skip(receivable.Count - 3).Select(r => (decimal)r["overdue"]));
                // A bracket row's id pairs today's year and month with the bracket name.
                Assert.Equal($"({TestCompany.Today:yyyy-MM},Over1)", (string)receivable.Last(r => (string)r["period"] == "Over1")["id"]);
            }
        }

        [Fact]
        public void ThePayableOtherRowsHaveTheSignOfTheSupplierRows()
        {
            using (var c = new TestCompany())
            {
                Company company = c.Open();
                // Six vendors V1 to V6, each with one invoice for i, due today, so all of them are
                // current.
                for (int i = 1; i <= 6; i++)
                {
                    Vendor vendor = company.Factories.VendorFactory.Create();
                    vendor.ID = vendor.Name = "V" + i;
                    vendor.Save();
                    PurchaseInvoice invoice = company.Factories.PurchaseInvoiceFactory.Create();
                    invoice.VendorReference = vendor.Key;
                    invoice.Date = invoice.DateDue = TestCompany.Today;
                    invoice.Amount = invoice.AmountDue = i;
                    invoice.Save();
                }
                company.Close();

                JArray rows = c.Run(new PayableAccountQuery(c.App));
                // V6 keeps its own row, and "Other" is a positive 3, which equals V1 + V2.
                Assert.Equal("V6=6,Other=3", string.Join(",", rows.Where(r => (string)r["Period"] == "Over0" && ((string)r["code"] == "V6" || (string)r["code"] == "Other")).Select(r => r["code"] + "=" + (decimal)r["overdue"])));
            }
        }

        [Fact]
        public void AccountStatusRowsAreKeyedOnTheirIdAndTypedAsText()
        {
            // The reader is opened directly, not through TestCompany.Run, so its schema can be
            // inspected.
            using (var c = new TestCompany())
            using (var reader = new AccountStatusQuery(c.App).Run(new DataContext(null, c.Connectivity, c.Dataset)))
            {
                Assert.Equal("id", reader.Schema.Key.Name);
                Assert.All(reader.Schema.Properties, p => Assert.Equal(typeof(string), p.Type));
            }
        }

        [Fact]
        public void QueuedVerbsComeBackFirstInFirstOut()
        {
            using (var c = new TestCompany())
            {
                // The queue is bound to the dataset and stored under the company folder.
                var queue = new VerbRepository(c.Dataset.Identifier, c.CompanyPath);
                queue.PushVerb("postcustomer", new JObject { ["code"] = "A" });
                queue.PushVerb("deletesupplier", new JObject { ["id"] = "B" });

                var first = queue.PopVerb(c.App);
                // After one pop, one verb remains; the popped tuple carries the context, the
                // payload and the verb type.
                Assert.Equal(new object[] { 1, "postcustomer", "A", c.Dataset.Identifier }, new object[] { queue.Count, first.Item3.Verb, (string)first.Item2["code"], first.Item1.Dataset.Identifier });
                Assert.Equal("deletesupplier", queue.PopVerb(c.App).Item3.Verb);
                Assert.Equal(0, queue.Count);
                // Once the queue is empty, its JSON file no longer exists in the company folder.
                Assert.False(System.IO.File.Exists(System.IO.Path.Combine(c.CompanyPath, "VerbRepository.json")));
            }
        }
    }
}
