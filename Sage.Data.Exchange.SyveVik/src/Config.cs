/*
 * Holds the adapter settings that Newtonsoft reads and writes as JSON: the data sources, whether
 * background updates may run, the times to check for updates, and a last-modified stamp.
 */
using Newtonsoft.Json;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Settings for this adapter.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// These defaults stay in effect when the JSON leaves these keys out.
        /// </summary>
        public Config()
        {
            AllowBackgroundUpdates = true;
            UpdateCheckTimes = new DateTime[] { new DateTime(2000, 1, 1, 3, 0, 0) };
        }

        [JsonProperty("dataSources")]
        public DataSource[] DataSources { get; set; }

        [JsonProperty("allowBackgroundUpdates")]
        public bool AllowBackgroundUpdates { get; internal set; }

        [JsonProperty("updateCheckTimes")]
        public DateTime[] UpdateCheckTimes { get; internal set; }

        [JsonProperty("lastModified")]
        public DateTime? LastModified { get; set; }
    }
}
