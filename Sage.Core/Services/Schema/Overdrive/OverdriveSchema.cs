/*
 * Loads a schema set from a blob named after its id plus ".json" under the configured base
 * address, turns the blob's top-level JSON properties into a dictionary and caches it under the
 * id. Later calls for the same id are served from the cache without reading the blob. Initialise
 * sets the base address that GetSchemaAsync hands to the provider, so it is called first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Components;
using Sage.Core.Services.Schema.AzureBlobStorage;

namespace Sage.Core.Services.Schema.Overdrive
{
    /// <summary>
    /// Schema sets published as JSON blobs "{schemaId}.json" below a base address, cached by id.
    /// </summary>
    public class OverdriveSchema : ISchemaService
    {
        private const string BaseUriConfigKey = "BaseUri";

        private readonly AzureBlobStorageProvider _provider;
        private readonly ICache _cache;
        /// <summary>
        /// Null until Initialise runs, and also null when the configuration has no "BaseUri"
        /// property.
        /// </summary>
        private string _baseUri;

        public OverdriveSchema(AzureBlobStorageProvider provider, ICache cache)
        {
            _provider = provider;
            _cache = cache;
        }

        /// <summary>
        /// Reads the configuration {"BaseUri": "…"}.
        /// </summary>
        public void Initialise(string jsonConfig)
        {
            // The JObject indexer yields null for an absent key, so a configuration without
            // "BaseUri" does not throw here.
            _baseUri = (string)JObject.Parse(jsonConfig)[BaseUriConfigKey];
        }

        public async Task<IDictionary<string, JToken>> GetSchemaAsync(string schemaId)
        {
            // A cache hit returns at once and never touches the blob store.
            if (_cache.TryGet<IDictionary<string, JToken>>(schemaId, out var schema))
            {
                return schema;
            }

            // The blob name is built from the id, so an id of "sales" reads "sales.json" below the
            // base address.
            var text = await _provider.GetBlobTextAsync(_baseUri, schemaId + ".json").ConfigureAwait(false);
            // Only top-level properties become entries, so {"a": 1, "b": {"c": 2}} gives keys "a"
            // and "b", with "b" holding the nested object as one token; text that is not a JSON
            // object fails to parse and nothing is cached.
            schema = JObject.Parse(text).Properties().ToDictionary(property => property.Name, property => property.Value);
            // Cached under the bare id, not the file name, so the lookup above matches it.
            _cache.AddOrUpdate(schemaId, schema);
            return schema;
        }
    }
}
