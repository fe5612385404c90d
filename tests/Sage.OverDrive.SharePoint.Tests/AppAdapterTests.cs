/*
 * Syncs the app adapter over a company written to a fresh temp folder, using the engine and server
 * supplied by the EngineTest base and ServerFixture. The company file has twelve monthly
 * accounting periods for this calendar year and two Ages entries. A customer is then saved, the
 * adapter is initialised, and its data source is switched to data sync before the sync runs. The
 * test checks that the customer list stays empty, that the job hub was asked to apply roles for
 * the group, and that the period list exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange;
using Sage.Zenvato.API;
using Xunit;

namespace Sage.OverDrive.SharePoint.Tests
{
    [Collection("server")]
    public class AppAdapterTests : EngineTest
    {
        public AppAdapterTests(ServerFixture server) : base(server) { }

        [Fact]
        public async Task UploadOfAStandInCompanyCreatesItsListsAndHoldsContentsUntilRolesApply()
        {
            ZenvatoSession.DataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Periods run month by month from 1 January. Each ends the day before the next month
            // starts, so i = 1 gives 1 February to the last day of February.
            var year = new DateTime(DateTime.Today.Year, 1, 1);
            // Two entries, with Days 0 and 9999, shared by receivables and payables.
            var ages = new JArray(new JObject { ["Label"] = "Current", ["Days"] = 0 }, new JObject { ["Label"] = "Over", ["Days"] = 9999 });
            Directory.CreateDirectory(Path.Combine(ZenvatoSession.DataPath, "CO"));
            File.WriteAllText(Path.Combine(ZenvatoSession.DataPath, "CO", "company.json"), new JObject
            {
                ["Guid"] = Guid.NewGuid(), ["CompanyName"] = "Stand-in Co", ["DatabaseName"] = "co", ["ServerName"] = "local",
                ["Defaults"] = new JObject
                {
                    ["GeneralLedger"] = new JObject { ["AccountingPeriods"] = new JArray(Enumerable.Range(0, 12).Select(i => new JObject { ["From"] = year.AddMonths(i), ["To"] = year.AddMonths(i + 1).AddDays(-1) })) },
                    ["Receivables"] = new JObject { ["Ages"] = ages }, ["Payables"] = new JObject { ["Ages"] = ages }
                }
            }.ToString());
            var session = new ZenvatoSession();
            var company = session.Open(session.CompanyList().Single(), true);
            var customer = company.Factories.CustomerFactory.Create();
            customer.ID = "ALDRED";
            customer.Name = "Aldred Builders";
            customer.Save();
            company.Close();

            // The app adapter as its start leaves it after the licence check, which stays closed here
            var adapter = new Data.Exchange.SyveVik.AppAdapter();
            adapter.Initialise(Core);
            var app = adapter.GetAppServices().OfType<DataSyncAppService>().Single();
            // Initialise is invoked by reflection on the extractor's runtime type.
            app.GetExtractor().GetType().GetMethod("Initialise").Invoke(app.GetExtractor(), null);
            var config = adapter.GetConfig();
            // Only the first data source is switched to data sync, and Single below then expects
            // one dataset.
            config.DataSources[0].UseDataSync = true;
            adapter.SaveConfig(config, true);

            var dataset = app.GetDatasets().Single();
            await DataSync.Sync(app, dataset, Adapter);

            // The new lists of a role-enabled dataset stay empty until the roles have been applied
            var group = Server.GroupId(dataset);
            Assert.Empty(Server.Items(dataset, "sage.overdrive.customer.default"));
            // Some notification must name this group and list applyroles among its resource types.
            Assert.Contains(Server.Send(HttpMethod.Get, "/jobhub/api/notify"), n => (string)n["groupId"] == group && n["resourceTypes"].Any(t => (string)t == "applyroles"));
            Assert.Contains("sage.overdrive.period.default", Server.Lists(dataset));
        }
    }
}
