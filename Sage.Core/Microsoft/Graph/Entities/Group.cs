using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sage.Core.Microsoft.Graph.Entities
{
    /// <summary>
    /// A directory object, for example a group member.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DirectoryObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A Microsoft 365 or security group. The dataset it belongs to and the machine it is linked to
    /// are kept in the properties sageGlobalIdentifier and sageInstallId.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Group : DirectoryObject
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("mailNickname")]
        public string MailNickname { get; set; }

        [JsonProperty("groupTypes")]
        public string[] GroupTypes { get; set; }

        [JsonProperty("mailEnabled")]
        public bool MailEnabled { get; set; }

        [JsonProperty("securityEnabled")]
        public bool SecurityEnabled { get; set; }

        [JsonProperty("sageGlobalIdentifier")]
        public string SageGlobalIdentifier { get; set; }

        [JsonProperty("sageInstallId")]
        public string SageInstallId { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; }

        /// <summary>
        /// The value of a directory extension: as a Dictionary&lt;string, object&gt;; null when absent.
        /// </summary>
        public object GetExtension(string name)
        {
            return AdditionalData != null && AdditionalData.TryGetValue(name, out var value) && value is JObject extension
                ? extension.ToObject<Dictionary<string, object>>()
                : null;
        }
    }
}
