using System.Text;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Utility;

namespace Sage.Core.Services.Schema.AzureBlobStorage
{
    /// <summary>
    /// Reads publicly readable blobs over HTTP.
    /// </summary>
    public class AzureBlobStorageProvider
    {
        /// <summary>
        /// The text of a blob below a base address; the setting Sage.Core.SchemaBaseUri, when set, replaces the base.
        /// </summary>
        public async Task<string> GetBlobTextAsync(string baseUri, string blobName)
        {
            var root = string.IsNullOrEmpty(GraphConfig.SchemaBaseUri) ? baseUri : GraphConfig.SchemaBaseUri;
            var url = root.TrimEnd('/') + "/" + blobName;
            using (var response = await Http.Client.GetAsync(url).ConfigureAwait(false))
            {
                var content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw Http.Failure("GET", url, response.StatusCode, content);
                }
                return Encoding.UTF8.GetString(content);
            }
        }
    }
}
