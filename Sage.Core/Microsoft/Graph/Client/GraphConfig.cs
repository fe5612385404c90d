using System;
using System.Configuration;

namespace Sage.Core.Microsoft.Graph.Client
{
    /// <summary>
    /// Service addresses and application settings. Each value is read once from the appSettings key of
    /// the same name, overridden by an environment variable of that name, else its default.
    /// </summary>
    public static class GraphConfig
    {
        public enum OverDriveEnvironment
        {
            Dev,
            Test,
            Staging,
            Production
        }

        /// <summary>Graph root without trailing slash; also the resource of Graph tokens.</summary>
        public static string GraphApiUri { get; set; } = Read("Sage.Core.GraphApiUri", "https://graph.microsoft.com").TrimEnd('/');

        public static string GraphApiVersion { get; set; } = Read("Sage.Core.GraphApiVersion", "v1.0");

        /// <summary>Azure AD authority root without trailing slash.</summary>
        public static string AzureAdUri { get; set; } = Read("Sage.Core.AzureAdUri", "https://login.microsoftonline.com").TrimEnd('/');

        public static string ClientId { get; set; } = Read("Sage.Core.ClientId", string.Empty);

        public static string ClientIdRedirectUri { get; set; } = Read("Sage.Core.ClientIdRedirectUri", "urn:ietf:wg:oauth:2.0:oob");

        /// <summary>JobHub root; empty turns notifications off.</summary>
        public static string JobHubApiUrl { get; set; } = Read("Sage.Core.JobHubApiUrl", string.Empty);

        /// <summary>When set, schemas are fetched below this address instead of the one they are configured with.</summary>
        public static string SchemaBaseUri { get; set; } = Read("Sage.Core.SchemaBaseUri", string.Empty);

        public static OverDriveEnvironment CurrentEnvironment { get; set; } =
            (OverDriveEnvironment)Enum.Parse(typeof(OverDriveEnvironment), Read("Sage.Core.Environment", nameof(OverDriveEnvironment.Production)), true);

        /// <summary>
        /// The absolute Graph address of a path below the version root.
        /// </summary>
        internal static string Url(string path)
        {
            return $"{GraphApiUri}/{GraphApiVersion}/{path}";
        }

        private static string Read(string key, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrEmpty(value))
            {
                value = ConfigurationManager.AppSettings[key];
            }
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
