/*
 * Builds SharePoint list definitions from object schemas and makes sure each list exists through
 * the client, at most once per manager instance. UpsertList loads the shared static dynamic schema
 * on first use, builds the list (name, description, prefixed fields and an "od_id" primary key),
 * ensures it, and in push mode deletes all items of a list that already existed. String field
 * lengths come from the dynamic schema, so it must be loaded before BuildList runs. Lists already
 * handled are cached under a key made of name, security category, domain and scope.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Services.Schema;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;
using Sage.OverDrive.SharePoint.Client;

namespace Sage.OverDrive.SharePoint.Schema
{
    internal class SharePointSchemaManager : ISharePointSchemaManager
    {
        public IDataset Dataset { get; }

        /// <summary>
        /// Only read when the static cache is empty, so changing it after the first load has no
        /// effect until ClearCache runs.
        /// </summary>
        public string SchemaId { get; set; } = DefaultSchema;
        internal const string DefaultSchema = "sage-50-global";

        /// <summary>
        /// Keyed by GetKey; a repeat call for the same key skips the ensure and delete steps.
        /// </summary>
        private Dictionary<string, List> ProcessedLists { get; } = new Dictionary<string, List>();

        private ISharePointClient _client;
        private ISchemaService _schemaService;
        public const string FieldPrefix = "od_";
        public const int DefaultStringLength = 4000;

        // Shared cache of the dynamic schema, loaded once and reused by all
        // instances until ClearCache is called.
        private static IDictionary<string, JToken> _dynamicSchema;

        public SharePointSchemaManager(ISharePointClient client, ISchemaService schemaService, IDataset dataset)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _schemaService = schemaService ?? throw new ArgumentNullException(nameof(schemaService));

            Dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
        }

        public static void ClearCache()
        {
            _dynamicSchema = null;
        }

        public async Task<Tuple<UpsertListResult, List>> UpsertList(MicrosoftApiToken microsoftApiToken, DataSyncPushMode pushMode, ObjectSchema schema)
        {
            // Stays Unknown when the list was already processed by this manager, since
            // EnsureListPresent is not called again.
            var result = UpsertListResult.Unknown;

            // each list is only ensured once per manager
            if (!ProcessedLists.TryGetValue(GetKey(schema), out var list))
            {
                // The cache is static, so whichever manager gets here first loads it using its own
                // SchemaId.
                if (_dynamicSchema == null)
                {
                    _dynamicSchema = await LoadDynamicSchema(SchemaId);
                }

                // Must follow the load above because LoadStringMetadata reads _dynamicSchema
                // without a null check.
                list = BuildList(schema);

                // upsert the list
                result = await _client.EnsureListPresent(microsoftApiToken, list);

                // in push mode, delete all existing items unless the list was just created
                if (pushMode == DataSyncPushMode.Push && result != UpsertListResult.Created)
                {
                    await _client.DeleteAllItems(microsoftApiToken, list);
                }

                ProcessedLists.Add(GetKey(schema), list);
            }

            return new Tuple<UpsertListResult, List>(result, list);
        }

        public static string GetFieldTitle(string name)
        {
            // Example: "address.city" becomes "od_address_city".
            return $"{FieldPrefix}{name.Replace('.', '_')}";
        }

        private List BuildList(ObjectSchema schema)
        {
            string listName;
            if (ListSchema.IsVerbList(schema.Name))
            {
                // Null only when both parts are empty; domain "a" with an empty scope gives "a.".
                string context = string.IsNullOrEmpty(schema.Domain) && string.IsNullOrEmpty(schema.Scope) ? null : $"{schema.Domain}.{schema.Scope}";
                // The flag is true only for the sheetChangeRequests schema.
                listName = ListSchema.GetVerbListName(context, schema.Name == OverDriveSchema.sheetChangeRequests);
            }
            else
            {
                listName = ListSchema.GetListName(schema);
            }

            return new List
            {
                Title = listName,
                Description = ListSchema.GetListDescription(schema),
                Fields = GetFields(schema),
                PrimaryKeyFieldName = GetFieldTitle("id"),
            };
        }

        private async Task<IDictionary<string, JToken>> LoadDynamicSchema(string schemaId)
        {
            return await _schemaService.GetSchemaAsync(schemaId);
        }

        private IEnumerable<Field> GetFields(ObjectSchema schema)
        {
            var fields = new List<Field>();
            foreach (var prop in schema.Properties)
            {
                // The sysisdeleted property, matched case-insensitively, never becomes a list
                // column.
                if (!prop.Name.Equals(OverDriveSchema.sysisdeleted, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    var field = new Field
                    {
                        Title = GetFieldTitle(prop.Name),
                        DataType = prop.Type,
                        IsIndexed = IndexedFields.IsPropertyIndexed(schema.Name, prop.Name),
                        EnforceUniqueValues = IndexedFields.IsPropertyUniqueEnforced(schema.Name, prop.Name)
                    };

                    if (field.DataType == typeof(string))
                    {
                        LoadStringMetadata(field, schema, prop);
                    }

                    fields.Add(field);
                }
            }

            return fields;
        }

        private void LoadStringMetadata(Field field, ObjectSchema schema, PropertySchema property)
        {
            // The 4000 default stays when the dynamic schema has no entry for the property or the
            // entry is not a JSON object.
            field.MaxLength = DefaultStringLength;

            if (!_dynamicSchema.TryGetValue(GetDynamicSchemaKey(schema, property), out var value)) { return; }

            if (!(value is JObject jobject)) { return; }

            if (jobject.TryGetValue("maxLength", out var maxLength))
            {
                field.MaxLength = maxLength.Value<int>();
            }

            // Checked after maxLength, so an array type wins: {"maxLength":50,"type":"array"}
            // gives int.MaxValue.
            if (jobject.TryGetValue("type", out var type) && type.Value<string>() == "array")
            {
                field.MaxLength = int.MaxValue;
            }
        }

        private string GetDynamicSchemaKey(ObjectSchema schema, PropertySchema property)
        {
            // Schema "Invoice" with property "total" gives "Invoice.total".
            return $"{schema.Name}.{property.Name}";
        }

        private static string GetKey(ObjectSchema schema)
        {
            // A null security category leaves an empty segment, e.g. "Invoice..dom.scope", so it
            // still differs from keys with a category.
            return $"{schema.Name}.{schema.SecurityCategory?.Name}.{schema.Domain}.{schema.Scope}";
        }
    }
}
