/*
 * Reads pending request verbs from an inbox list and returns them to the exchange engine as a JSON
 * array string. DownloadVerbs gets a Microsoft API token and, outside Capture mode, makes sure the
 * verb response list exists. It then upserts the inbox list, whose schema domain and scope come
 * from the source string. When that upsert reports Created it returns the empty array without
 * reading anything; otherwise each list item becomes a JSON object built from its od_-prefixed
 * fields, and items lacking od_id are dropped. Both upserts record the list as a protected
 * resource when it is created outside Receive mode.
 */
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Sage.OverDrive.SharePoint.Client;
using Sage.OverDrive.SharePoint.Schema;

namespace Sage.OverDrive.SharePoint {
  class SharePointDownloadContext : SharePointBaseContext, IDataSyncDownloadContext {
    public SharePointDownloadContext(SharePointConnectivityAdapter adapter, DataContext context, IServiceProvider serviceProvider)
      : base(adapter, context, serviceProvider) {
    }

    public Task<string> DownloadVerbs() {
      // Without a source, the verbs get no location field and the inbox keeps the factory schema's
      // default domain and scope.
      return DownloadVerbs(null);
    }

    public async Task<string> DownloadVerbs(string source) {
      MicrosoftApiToken microsoftApiToken = await MicrosoftApiToken.GetToken();

      await EnsureVerbResponsePresent(microsoftApiToken);

      ObjectSchema schema = GetRequestSchema(source);
      var upsertListResult = await SchemaManager.UpsertList(microsoftApiToken, Context.PushMode, schema);
      UpsertListResult result = upsertListResult.Item1;
      List list = upsertListResult.Item2;

      // If we're reusing a potentially stale inbox or resetting then we'll
      // need to record protection so as we will not delete it should it
      // not be stale or in the right form
      if (Context.PushMode != DataSyncPushMode.Receive && result == UpsertListResult.Created) {
        Office365Context.SyncState.AddProtectedResource(schema, SyncResourceKinds.List);
      }

      // We just created the inbox where no inbox existed before or
      // where the inbox or verb response by any name has been deleted.
      if (result == UpsertListResult.Created) {
        return EmptyJsonArray;
      }

      // Passes 5000 along with the list; an empty result returns the same empty array as the Created
      // case.
      var allItems = await SharePointClient.GetAllItems(microsoftApiToken, list, Client.SharePoint.SharePointClient.SharePointQueryRowLimit);
      if (!allItems.Any()) {
        return EmptyJsonArray;
      }

      // Build a verb from each item that carries a content id
      JArray verbs = new JArray();
      foreach (ListItem item in allItems) {
        JObject record = VerbFromListItem(source, item);
        if (record != null) {
          verbs.Add(record);
        }
      }

      return verbs.ToString();
    }

    private async Task EnsureVerbResponsePresent(MicrosoftApiToken microsoftApiToken) {
      if (Context.PushMode == DataSyncPushMode.Capture) {
        //  Skip it as it'll be deleted later anyway and we don't
        //  currently have a means to make the $schema set lazily
        //  or in a background thread or task.
        return;
      }

      ObjectSchema schema = SystemObjectSchemaFactory.GetVerbResultsSchema();

      var upsertListResult = await SchemaManager.UpsertList(microsoftApiToken, Context.PushMode, schema);
      UpsertListResult result = upsertListResult.Item1;

      // If we're reusing a potentially stale inbox or resetting then we'll
      // need to record protection so as we will not delete it should it
      // not be stale or in the right form
      if (Context.PushMode != DataSyncPushMode.Receive && result == UpsertListResult.Created) {
        Office365Context.SyncState.AddProtectedResource(schema, SyncResourceKinds.List);
      }
    }

    private static JObject VerbFromListItem(string source, ListItem item) {
      JObject verb = new JObject();
      bool hasContentId = false;

      // Add a location metadata record if one was supplied
      if (!string.IsNullOrEmpty(source)) {
        verb["location"] = new JValue(source);
      }

      // Only keys starting with od_ are copied, with the prefix stripped. For example, an item
      // with od_id 7, od_payload {"a":1} and Title yields id 7 and payload as a nested object, and
      // Title is left out.
      foreach (var pair in item.Values) {
        if (pair.Key.StartsWith(SharePointSchemaManager.FieldPrefix)) {
          string name = pair.Key.Substring(SharePointSchemaManager.FieldPrefix.Length);
          object value = pair.Value;

          // The od_id key being present is enough to mark the item as a verb, even when its value
          // is null.
          hasContentId |= (name == "id");

          JToken token;
          // payload and extensionProperties hold JSON text and are parsed into nested tokens;
          // every other field is wrapped as a plain value.
          if (name == "payload" || name == "extensionProperties") {
            token = ParseJson(value);
          }
          else {
            token = new JValue(value);
          }

          verb[name] = token;
        }
      }

      if (hasContentId) {
        return verb;
      }

      return null; // Just so we can skip it
    }

    /// <summary>
    /// Null or empty text gives a null token. Any other text must be valid JSON, since
    /// DeserializeObject throws on malformed input.
    /// </summary>
    private static JToken ParseJson(object value) {
      if (value == null) {
        return null;
      }

      string json = value.ToString();
      if (string.IsNullOrEmpty(json)) {
        return null;
      }

      return JsonConvert.DeserializeObject<JToken>(json);
    }

    private ObjectSchema GetRequestSchema(string source) {
      ObjectSchema schema = SystemObjectSchemaFactory.GetVerbSchema();

      if (!string.IsNullOrEmpty(source)) {
        // Splits on dots. For example, sales.eu.orders sets Domain to sales and Scope to eu and
        // ignores the rest, while sales alone sets only Domain.
        string[] parts = source.Split('.');
        if (parts.Length > 0) {
          schema.Domain = parts[0];
        }

        if (parts.Length > 1) {
          schema.Scope = parts[1];
        }
      }

      return schema;
    }
  }
}
