/*
 * JSON shapes for Graph's $batch endpoint: a request collection to post and the response
 * collection that comes back, matched by id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sage.Core.Microsoft.Graph.Model
{
    /// <summary>
    /// The body of a POST to $batch.
    /// </summary>
    public class BatchRequestCollection
    {
        [JsonProperty("requests")]
        public List<BatchRequest> Requests { get; set; }
    }

    /// <summary>
    /// One request of a batch; <see cref="URL"/> is relative to the Graph version root.
    /// </summary>
    public class BatchRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("url")]
        public string URL { get; set; }

        /// <summary>
        /// Null bodies and headers are left out of the JSON, so a GET carries only id, method and
        /// url.
        /// </summary>
        [JsonProperty("body", NullValueHandling = NullValueHandling.Ignore)]
        public object Body { get; set; }

        [JsonProperty("headers", NullValueHandling = NullValueHandling.Ignore)]
        public ContentType Headers { get; set; }
    }

    public class ContentType
    {
        /// <summary>
        /// The property name maps to the hyphenated header name that the JSON needs.
        /// </summary>
        [JsonProperty("Content-Type")]
        public string Content_Type { get; set; }
    }

    public class BatchResponseCollection
    {
        [JsonProperty("responses")]
        public IEnumerable<BatchResponse> Responses { get; set; }
    }

    public class BatchResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Status holds each inner request's HTTP status, so the batch call as a whole can succeed
        /// while single responses fail.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("body")]
        public object Body { get; set; }
    }
}
