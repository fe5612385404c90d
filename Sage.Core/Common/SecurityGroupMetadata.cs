using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sage.Core.Common
{
    /// <summary>
    /// Role metadata of a dataset security group, kept either as JSON text in the group description
    /// or as a directory extension object.
    /// </summary>
    public class SecurityGroupMetadata
    {
        public string RoleIdentifier { get; set; }

        /// <summary>
        /// Reads the metadata from a group description; null when the text is not metadata.
        /// </summary>
        public static SecurityGroupMetadata FromString(string description)
        {
            if (string.IsNullOrWhiteSpace(description) || !description.TrimStart().StartsWith("{"))
            {
                return null;
            }

            try
            {
                return FromDictionary(JObject.Parse(description).ToObject<Dictionary<string, object>>());
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the metadata from an extension object; null when it holds no role.
        /// </summary>
        public static SecurityGroupMetadata FromDictionary(Dictionary<string, object> values)
        {
            if (values == null)
            {
                return null;
            }

            var properties = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            if (!properties.TryGetValue(nameof(RoleIdentifier), out var role) || role == null)
            {
                return null;
            }

            return new SecurityGroupMetadata { RoleIdentifier = role.ToString() };
        }
    }
}
