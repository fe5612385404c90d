/*
 * Checks how the SharePoint adapter names lists and columns and how its client deals with existing
 * rows, large batches and failed batch items. The list-name cases call ListSchema directly. The
 * other tests use EngineTest's engine or a client and token from Connect, then read the resulting
 * items or columns straight from the shared server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Xunit;
using Field = Sage.OverDrive.SharePoint.Client.Field;
using List = Sage.OverDrive.SharePoint.Client.List;
using ListItem = Sage.OverDrive.SharePoint.Client.ListItem;

namespace Sage.OverDrive.SharePoint.Tests
{
    [Collection("server")]
    public class RuleTests : EngineTest
    {
        public RuleTests(ServerFixture server) : base(server) { }

        [Theory]
        [InlineData(null, true, "sage.overdrive._verbs-verbRequest.default")]
        [InlineData(null, false, "sage.overdrive._verbs-verbResponse.default")]
        [InlineData("Approvals.Transactions", true, "sage.overdrive._verbsApprovals.Transactions.default")]
        [InlineData("Approvals.Transactions", false, "sage.overdrive._verbs-verbResponse.default")]
        public void VerbListsAreNamedByLocation(string location, bool isRequest, string expected)
        {
            // The request list for a null location is "_verbs-verbRequest", and for
            // "Approvals.Transactions" it is "_verbsApprovals.Transactions". In every case shown,
            // responses go to the one "_verbs-verbResponse" list whatever the location.
            Assert.Equal(expected, ListSchema.GetVerbListName(location, isRequest));
        }

        [Fact]
        public async Task UploadedColumnsArePrefixedTypedAndSizedFromTheSchema()
        {
            TestData.Customers.Add(new object[] { "c1", "Alpha", 10m, false });
            await Sync();

            // Only columns starting with od_ are kept, which leaves out the list's own columns.
            var columns = Server.Send(HttpMethod.Get, $"/v1.0/groups/{Server.GroupId(Dataset)}/sites/root/lists/{ListSchema.GetListName("customer", SecurityCategory.Default)}/columns")["value"]
                .Where(c => ((string)c["name"]).StartsWith("od_")).ToDictionary(c => (string)c["name"]);
            // "credit.limit" becomes od_credit_limit, with the dot turned into an underscore.
            // isDeleted gets no column, so exactly three od_ columns are expected.
            Assert.Equal(new[] { "od_credit_limit", "od_id", "od_name" }, columns.Keys.OrderBy(k => k));
            Assert.True((bool)columns["od_id"]["indexed"] && (bool)columns["od_id"]["enforceUniqueValues"]);
            // The id column must be indexed and unique, string columns must be 60 characters long,
            // and the decimal column must be a number column.
            Assert.Equal(60, (int)columns["od_name"]["text"]["maxLength"]);
            Assert.NotNull(columns["od_credit_limit"]["number"]);
        }

        [Fact]
        public async Task FirstUploadIntoAnExistingListRemovesRowsItDidNotTouch()
        {
            // The customer list is created ahead of the engine and holds a "stale" row that the
            // source never had. The first sync must leave only c1.
            var (client, token) = await Connect();
            var list = new List { Title = "sage.overdrive.customer.default", PrimaryKeyFieldName = "od_id", Fields = new[] { new Field { Title = "od_id", DataType = typeof(string) } } };
            await client.EnsureListPresent(token, list);
            await client.AddItems(token, list, new[] { new ListItem { Values = new Dictionary<string, object> { ["od_id"] = "stale" } } });

            TestData.Customers.Add(new object[] { "c1", "Alpha", 10m, false });
            await Sync();

            Assert.Equal(new[] { "c1" }, Server.Items(Dataset, list.Title).Select(i => (string)i["od_id"]));
        }

        [Fact]
        public async Task BatchesAreSplitAndPagesFollowed()
        {
            var (client, token) = await Connect();
            var list = new List { Title = "sage.overdrive.paged.default", PrimaryKeyFieldName = "od_id", Fields = new[] { new Field { Title = "od_id", DataType = typeof(string) } } };
            await client.EnsureListPresent(token, list);

            // The 105 items are meant to span more than one batch and more than one page.
            // GetAllItems must follow the pages to count all of them.
            await client.AddItems(token, list, Enumerable.Range(0, 105).Select(i => new ListItem { Values = new Dictionary<string, object> { ["od_id"] = "i" + i } }));
            Assert.Equal(105, (await client.GetAllItems(token, list)).Count());

            // DeleteExcept must reach items on every page, leaving only i104.
            await client.DeleteExcept(token, list, new[] { "i104" });
            Assert.Equal(new[] { "i104" }, Server.Items(Dataset, list.Title).Select(i => (string)i["od_id"]));
        }

        [Theory]
        [InlineData(429, false)]
        [InlineData(500, false)]
        [InlineData(404, true)]
        public async Task FailedBatchItemsAreRetriedOrThrown(int status, bool throws)
        {
            var (client, token) = await Connect();
            var list = new List { Title = "sage.overdrive.retry.default", PrimaryKeyFieldName = "od_id", Fields = new[] { new Field { Title = "od_id", DataType = typeof(string), EnforceUniqueValues = true } } };
            await client.EnsureListPresent(token, list);
            ListItem Item(string id) => new ListItem { Values = new Dictionary<string, object> { ["od_id"] = id } };
            await client.AddItems(token, list, new[] { Item("a") });
            // Fails the next request on this list's items path once with the given status. The
            // batch then adds a new "b" and a duplicate of the unique "a". With 429 or 500 there
            // is no error and b is stored. With 404 the call throws and b is not stored. In
            // neither case does a second "a" appear.
            Server.Fail(status, 1, $"/lists/{list.Title}/items");

            var error = await Record.ExceptionAsync(() => client.AddItems(token, list, new[] { Item("b"), Item("a") }));

            Assert.Equal(throws, error != null);
            Assert.Equal(throws ? new[] { "a" } : new[] { "a", "b" }, Server.Items(Dataset, list.Title).Select(i => (string)i["od_id"]).OrderBy(i => i));
        }
    }
}
