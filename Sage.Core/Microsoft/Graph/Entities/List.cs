using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sage.Core.Microsoft.Graph.Entities
{
    /// <summary>
    /// A SharePoint list of a group site; lists are addressed by their display name.
    /// </summary>
    public class List
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("list", NullValueHandling = NullValueHandling.Ignore)]
        public ListInfo ListInfo { get; set; }

        [JsonProperty("primaryKeyFieldName", NullValueHandling = NullValueHandling.Ignore)]
        public string PrimaryKeyFieldName { get; set; }

        [JsonProperty("columns", NullValueHandling = NullValueHandling.Ignore)]
        public List<Field> Columns { get; set; }

        [JsonIgnore]
        public IEnumerable<Field> Fields { get; set; }
    }

    public class ListInfo
    {
        [JsonProperty("template")]
        public string Template { get; set; }
    }

    /// <summary>
    /// A list item; <see cref="Values"/> holds its fields.
    /// </summary>
    public class ListItem
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("fields")]
        public Dictionary<string, object> Values { get; set; }

        /// <summary>
        /// The value of a field, null when the item has no such field.
        /// </summary>
        public object this[string field] => Values != null && Values.TryGetValue(field, out var value) ? value : null;

        public void SetValue(string field, object value)
        {
            if (Values == null)
            {
                Values = new Dictionary<string, object>();
            }
            Values[field] = value;
        }
    }

    /// <summary>
    /// A list column; exactly one of <see cref="Number"/>, <see cref="DateTime"/> and <see cref="Text"/> gives its type.
    /// </summary>
    public class Field
    {
        [JsonProperty("name")]
        public string Title { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("indexed")]
        public bool IsIndexed { get; set; }

        [JsonProperty("enforceUniqueValues")]
        public bool EnforceUniqueValues { get; set; }

        [JsonProperty("number", NullValueHandling = NullValueHandling.Ignore)]
        public NumberColumn Number { get; set; }

        [JsonProperty("dateTime", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeColumn DateTime { get; set; }

        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public TextColumn Text { get; set; }
    }

    public class NumberColumn
    {
    }

    public class DateTimeColumn
    {
    }

    public class TextColumn
    {
        [JsonProperty("maxLength")]
        public int MaxLength { get; set; }

        [JsonProperty("allowMultipleLines")]
        public bool AllowMultipleLines { get; set; }
    }
}
