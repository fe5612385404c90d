/*
 * End-to-end tests run the DataSync engine and the SharePoint clients against the server shared
 * through ServerFixture, then read the server's JSON directly to check lists, items, permissions
 * and notifications. EngineTest gives each test a fresh engine, store and dataset. Customer rows
 * come from TestData.Customers, verb requests are posted straight into inbox lists, and failures
 * are injected with Server.Fail. Several tests skip the engine and call ISharePointClient,
 * CsomSharePointClient or GraphSharePointClient over a client and token from Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Sage.Core.Common.Security;
using Sage.Core.Microsoft.Graph.Client;
using Sage.OverDrive.SharePoint.Client;
using Sage.OverDrive.SharePoint.Client.Csom;
using Sage.OverDrive.SharePoint.Client.Graph;
using Sage.OverDrive.SharePoint.Client.SharePoint;
using Xunit;
using Config = Sage.Core.Microsoft.Graph.Entities.Config;
using Field = Sage.OverDrive.SharePoint.Client.Field;
using List = Sage.OverDrive.SharePoint.Client.List;
using ListItem = Sage.OverDrive.SharePoint.Client.ListItem;

namespace Sage.OverDrive.SharePoint.Tests
{
    [Collection("server")]
    public class JobTests : EngineTest
    {
        /// <summary>
        /// The names follow the pattern prefix, query or verb location, then the default security
        /// category. RuleTests checks the same names through ListSchema.
        /// </summary>
        private const string CustomerList = "sage.overdrive.customer.default";
        private const string Inbox = "sage.overdrive._verbs-verbRequest.default";
        private const string ApprovalsInbox = "sage.overdrive._verbsApprovals.Transactions.default";
        private const string Outbox = "sage.overdrive._verbs-verbResponse.default";

        public JobTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Columns carry the od_ prefix, so the schema's "name" property is od_name. Sorting keeps
        /// the check independent of the server's item order.
        /// </summary>
        private string[] Names() => Server.Items(Dataset, CustomerList).Select(i => (string)i["od_name"]).OrderBy(n => n).ToArray();

        [Fact]
        public async Task UploadCreatesTheListThenUpdatesAndDeletesRows()
        {
            TestData.Customers.AddRange(new[] { new object[] { "c1", "Alpha", 10m, false }, new object[] { "c2", "Beta", 20m, false }, new object[] { "c3", "Gamma", 30m, false } });
            await Sync();
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Names());

            // c1 is unchanged (so not uploaded, and left alone), c2 changes, c3 is deleted at source, c4 is new
            TestData.Customers[1] = new object[] { "c2", "Beta 2", 20m, false };
            TestData.Customers[2] = new object[] { "c3", "Gamma", 30m, true };
            TestData.Customers.Add(new object[] { "c4", "Delta", 40m, false });
            await Sync();

            Assert.Equal(new[] { "Alpha", "Beta 2", "Delta" }, Names());
            // /jobhub/api/notify returns the notifications the server received. One of them must
            // name this dataset's group and the customer resource type.
            Assert.Contains(Server.Send(HttpMethod.Get, "/jobhub/api/notify"), n => (string)n["groupId"] == Server.GroupId(Dataset) && n["resourceTypes"].Any(t => (string)t == "customer"));
        }

        [Fact]
        public async Task DownloadAppliesPendingVerbsAnswersThemAndEmptiesTheInboxes()
        {
            // This first download runs before anything is posted. It lets GroupId find the group
            // and lets items be posted into the inbox lists.
            await DataSync.Download(App, Dataset, Adapter);
            var group = Server.GroupId(Dataset);
            var ids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            // od_id ties the request to its answer in the outbox, and od_payload is the JSON the
            // verb receives. od_clientId is given only here and must be echoed in the answer.
            Server.Send(HttpMethod.Post, $"/v1.0/groups/{group}/sites/root/lists/{Inbox}/items", new { fields = new { od_id = ids[0], od_verb = "postcustomer", od_payload = "{\"name\":\"New\"}", od_clientId = "client-1" } });
            // The payload carries a "fail" key, so TestVerb throws "refused" and this request must
            // come back Failed.
            Server.Send(HttpMethod.Post, $"/v1.0/groups/{group}/sites/root/lists/{ApprovalsInbox}/items", new { fields = new { od_id = ids[1], od_verb = "posttransaction", od_payload = "{\"fail\":true}" } });

            await DataSync.Download(App, Dataset, Adapter);

            // Both payloads were applied. Ordering by n == null puts "New" (false) before the
            // failing payload's null name (true).
            Assert.Equal(new[] { "New", null }, TestData.Applied.Select(p => (string)p["name"]).OrderBy(n => n == null));
            // ToDictionary throws on a repeated od_id, so each request must have exactly one
            // answer.
            var answers = Server.Items(Dataset, Outbox).ToDictionary(i => (string)i["od_id"]);
            Assert.Equal("Succeeded", (string)answers[ids[0]]["od_state"]);
            Assert.Equal("client-1", (string)answers[ids[0]]["od_clientId"]);
            Assert.Equal("Failed", (string)answers[ids[1]]["od_state"]);
            Assert.Contains("refused", (string)answers[ids[1]]["od_messages"]);
            // Both inbox lists still exist but must hold no items after the download.
            Assert.Empty(Server.Items(Dataset, Inbox));
            Assert.Empty(Server.Items(Dataset, ApprovalsInbox));
        }

        [Fact]
        public async Task ResetDeletesTheListsAndTheNextSyncPushesEverything()
        {
            TestData.Customers.Add(new object[] { "c1", "Alpha", 10m, false });
            await Sync();

            // The reset must remove every sage.overdrive list. The next sync must upload c1 again
            // even though its row did not change since the first sync.
            await DataSync.Reset(App, Dataset, Adapter);
            Assert.DoesNotContain(Server.Lists(Dataset), l => l.StartsWith("sage.overdrive"));

            await Sync();
            Assert.Equal(new[] { "Alpha" }, Names());
        }

        [Fact]
        public async Task ApprovalsAreEnabledWhenTheApproversGroupHasMembers()
        {
            // The group is created with this dataset's identifier and a description naming the
            // Approvers role. After one member is added, ApprovalsStatus must answer the string
            // "true".
            var group = Server.Send(HttpMethod.Post, "/_stub/groups", new { displayName = "Approvers", securityEnabled = true, sageGlobalIdentifier = Dataset.Identifier, description = "{\"RoleIdentifier\":\"Approvers\"}" });
            Server.Send(HttpMethod.Post, $"/_stub/groups/{group["id"]}/members", new { displayName = "Ann" });

            Assert.Equal("true", await DataSync.ApprovalsStatus(App, Dataset, Adapter));
        }

        [Fact]
        public async Task ClientLibraryCallsWorkAgainstTheServer()
        {
            var (client, token) = await Connect();
            var list = new List
            {
                Title = "sage.overdrive.test.default",
                PrimaryKeyFieldName = "od_id",
                Fields = new[] { new Field { Title = "od_id", DataType = typeof(string), IsIndexed = true, EnforceUniqueValues = true }, new Field { Title = "od_n", DataType = typeof(int) } }
            };
            // The first call creates the list. The same definition then gives NoChanges, and a
            // definition with one more field gives Modified.
            Assert.Equal(UpsertListResult.Created, await client.EnsureListPresent(token, list));
            Assert.Equal(UpsertListResult.NoChanges, await client.EnsureListPresent(token, list));
            list.Fields = list.Fields.Concat(new[] { new Field { Title = "od_note", DataType = typeof(string), MaxLength = 300 } }).ToList();
            Assert.Equal(UpsertListResult.Modified, await client.EnsureListPresent(token, list));

            ListItem Item(string id, int n) => new ListItem { Values = new Dictionary<string, object> { ["od_id"] = id, ["od_n"] = n } };
            // Each row is rendered as id then number, for example "b5", sorted and joined with
            // commas. An empty list renders as "".
            async Task<string> Rows() => string.Join(",", (await client.GetAllItems(token, list)).Select(i => $"{i.Values["od_id"]}{i.Values["od_n"]}").OrderBy(r => r));

            await client.AddItems(token, list, new[] { Item("a", 1), Item("b", 2), Item("c", 3) });
            await client.UpdateItems(token, list, new[] { Item("b", 5) });
            // Upsert updates the existing c to 7 and adds d, which did not exist.
            await client.UpsertItems(token, list, new[] { Item("c", 7), Item("d", 4) });
            Assert.Equal("a1,b5,c7,d4", await Rows());
            await client.Delete(token, list, new[] { "a" });
            Assert.Equal("b5,c7,d4", await Rows());
            // DeleteExcept removes every item whose id is not listed, so only c is left.
            await client.DeleteExcept(token, list, new[] { "c" });
            Assert.Equal("c7", await Rows());
            await client.DeleteAllItems(token, list);
            Assert.Equal("", await Rows());

            // After permissions are broken and cleared, the grant must leave the list with unique
            // role assignments holding only Approvers.
            await client.BreakAndClearPermissions(token, list);
            await client.GrantPermissions(token, list, new[] { "Approvers" });
            var permissions = Server.Send(HttpMethod.Get, $"/_stub/groups/{token.GroupId}/lists/{list.Title}/permissions");
            Assert.True((bool)permissions["hasUniqueRoleAssignments"]);
            Assert.Equal(new[] { "Approvers" }, permissions["roleAssignments"].Select(a => (string)a["loginName"]));
            // a second call clears the list's own grants
            await client.BreakAndClearPermissions(token, list);
            Assert.Empty(Server.Send(HttpMethod.Get, $"/_stub/groups/{token.GroupId}/lists/{list.Title}/permissions")["roleAssignments"]);

            Assert.Contains(list.Title, (await client.GetLists(token)).Select(l => l.Title));
            await client.DeleteLists(token, new[] { list });
            Assert.DoesNotContain(list.Title, Server.Lists(Dataset));
        }

        /// <summary>
        /// A plain definition with no indexed or unique columns, shared by the CSOM and Graph tests
        /// and by both groups in the group test.
        /// </summary>
        private static readonly Common.List IdsList = new Common.List { Title = "sage.overdrive.ids.default", PrimaryKeyFieldName = "od_id", Fields = new[] { new Field { Title = "od_id", DataType = typeof(string) }, new Field { Title = "od_n", DataType = typeof(int) } } };

        /// <summary>
        /// A new GraphSharePointClient is built on each call, outside the factory that Connect
        /// uses.
        /// </summary>
        private static GraphSharePointClient GraphClient() => new GraphSharePointClient(new GraphRequest(new GraphRetryStrategy()), null, GraphConfig.GraphApiUri, GraphConfig.GraphApiVersion);

        private static Common.ListItem[] Items(params (string Id, int N)[] items) =>
            items.Select(i => new Common.ListItem { Values = new Dictionary<string, object> { ["od_id"] = i.Id, ["od_n"] = i.N } }).ToArray();

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task AClientReadsItsOwnAddsAndDeletesOnTheNextCall(bool csom)
        {
            // The same sequence runs through either the CSOM or the Graph client, after the
            // factory client creates the list. The client adds a, updates its own a and adds b,
            // deletes b, then adds b again. The expected a2,b4 holds only if each call sees the
            // previous call's effects.
            var (client, token) = await Connect();
            // The factory client is cast to SharePointClient to reuse its host and site names for
            // the CSOM client.
            var csomClient = new CsomSharePointClient(((SharePointClient)client).HostName, ((SharePointClient)client).SiteName);
            var graphClient = GraphClient();
            Task Upsert(params (string, int)[] items) => csom ? csomClient.UpsertItems(token, IdsList, Items(items)) : graphClient.UpsertItems(token, IdsList, Items(items));
            await client.EnsureListPresent(token, IdsList);

            await Upsert(("a", 1));
            await Upsert(("a", 2), ("b", 3));
            await (csom ? csomClient.Delete(token, IdsList, new[] { "b" }) : graphClient.Delete(token, IdsList, new[] { "b" }));
            await Upsert(("b", 4));

            Assert.Equal(new[] { "a2", "b4" }, Server.Items(Dataset, IdsList.Title).Select(i => $"{i["od_id"]}{i["od_n"]}").OrderBy(r => r));
        }

        [Fact]
        public async Task AGraphClientKeepsTheIdsOfEachGroupsListApart()
        {
            // The second dataset has its own identifier, so Connect(other) yields a token for
            // another group with a list of the same title.
            var other = new Sage.Data.Exchange.Common.Dataset(Guid.NewGuid().ToString("N"), "Other", "Company", null, null, false);
            var (client, token) = await Connect();
            var (_, otherToken) = await Connect(other);
            var graphClient = GraphClient();
            await client.EnsureListPresent(token, IdsList);
            await client.EnsureListPresent(otherToken, IdsList);
            await client.AddItems(token, IdsList, Items(("a", 1)));

            // the first group's map is read by the update, and the second group's list has the same title
            await graphClient.UpsertItems(token, IdsList, Items(("a", 2)));
            await graphClient.UpsertItems(otherToken, IdsList, Items(("a", 3)));

            // od_n comes back as a JSON integer, read as long and then narrowed to int. Single
            // requires one row in each group, so the second upsert of "a" must add to its own list
            // rather than update the first group's item.
            Assert.Equal(2, (int)(long)Server.Items(Dataset, IdsList.Title).Single()["od_n"]);
            Assert.Equal(3, (int)(long)Server.Items(other, IdsList.Title).Single()["od_n"]);
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        public async Task A401LeadsToOneReauthenticationAndRetry(int failures, bool fails)
        {
            // One 401 on the lists path must be survived through re-authentication and a retry.
            // With two 401s the retry fails too and the error surfaces, which shows there is only
            // one retry.
            var (client, token) = await Connect();
            Server.Fail(401, failures, "/sites/root/lists");

            var error = await Record.ExceptionAsync(() => client.GetLists(token));

            Assert.Equal(fails, error != null);
        }

        [Fact]
        public async Task ATokenThatCannotBeHadEndsInInvalidCredentials()
        {
            // An empty Config has no token cache. The sync must then end in
            // InvalidCredentialsException rather than another error.
            Adapter.SaveConfig(new Config());

            await Assert.ThrowsAsync<InvalidCredentialsException>(Sync);
        }
    }
}
