/*
 * Deletes, uploads, downloads and lists drive files over Graph, and a factory builds the clients.
 * Every call goes through Send, which joins the base URI, the version and a path under the drive
 * root. Send falls back to the client's own token when none is given and wraps the request in
 * telemetry when a service is set and enabled. A 404 makes each method return null rather than
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Microsoft.Graph.Telemetry;
using Sage.Core.Services.Telemetry;
using Sage.Data.Exchange.GraphExcelAPI.Model;

namespace Sage.Core.Microsoft.Graph.Client
{
    /// <summary>
    /// Files of a drive over Graph. Calls without a token use the one the client was made with.
    /// </summary>
    public class OneDriveClient : IOneDriveClient
    {
        private readonly IGraphRequest _request;
        private readonly string _baseUri;
        private readonly string _version;
        private readonly SecureString _bearerToken;

        public OneDriveClient(IGraphRequest request, string baseUri, string version, SecureString bearerToken)
        {
            _request = request;
            _baseUri = baseUri.TrimEnd('/');
            _version = version;
            _bearerToken = bearerToken;
        }

        /// <summary>
        /// If this is left null, Invoke runs the request without tracking. The factory sets it.
        /// </summary>
        internal ITelemetryService TelemetryService { get; set; }

        public async Task DeleteItemAsync(SecureString token, IDriveIdentifier drive, ItemIdentifier item)
        {
            await Send(nameof(DeleteItemAsync), $"{drive.DrivePath}/root:/{Escape(item.Path)}", token, _HttpMethod.DELETE).ConfigureAwait(false);
        }

        public async Task<DriveItem> UploadAsync(SecureString token, IDriveIdentifier drive, ItemIdentifier item, byte[] content)
        {
            var response = await Send(nameof(UploadAsync), $"{drive.DrivePath}/root:/{Escape(item.Path)}:/content", token, _HttpMethod.PUT, content).ConfigureAwait(false);
            // GraphRequest sends the byte array as raw octet-stream.
            return response?.DeserializeObject<DriveItem>();
        }

        public async Task<byte[]> GetContentAsync(SecureString token, IDriveIdentifier drive, ItemIdentifier item)
        {
            var response = await Send(nameof(GetContentAsync), $"{drive.DrivePath}/root:/{Escape(item.Path)}:/content", token, _HttpMethod.GET).ConfigureAwait(false);
            return response?.Content;
        }

        public async Task<IEnumerable<DriveItem>> GetChildrenAsync(SecureString token, IDriveIdentifier drive, string folder)
        {
            // Graph names the root itself "root", an item below it "root:/<path>:"
            string path = folder.Trim('/');
            var response = await Send(nameof(GetChildrenAsync), path.Length == 0 ? $"{drive.DrivePath}/root/children" : $"{drive.DrivePath}/root:/{Escape(path)}:/children", token, _HttpMethod.GET).ConfigureAwait(false);
            // Later pages go straight to _request, so telemetry tracks only the first page. A 404
            // returns null, not an empty sequence.
            return response?.DeserializeGroup<DriveItem>(token ?? _bearerToken, _request);
        }

        private Task<IGraphResponse> Send(string command, string path, SecureString token, _HttpMethod method, object body = null)
        {
            return TelemetryService.Invoke(GetType().Name, command,
                () => _request.SendRequestWithClient($"{_baseUri}/{_version}/{path}", token ?? _bearerToken, method, body));
        }

        private static string Escape(string path)
        {
            // Each segment is escaped on its own so the separators survive: "My Files/a b.txt"
            // becomes "My%20Files/a%20b.txt".
            return string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
        }
    }

    public class OneDriveClientFactory : IOneDriveClientFactory
    {
        private readonly ITelemetryService _telemetryService;

        public OneDriveClientFactory(ITelemetryService telemetryService)
        {
            _telemetryService = telemetryService;
        }

        public IOneDriveClient Create(string baseUri, string version, SecureString token)
        {
            // Each client gets its own GraphRequest with the default retry strategy, which allows
            // up to five retries with waits capped at 30 seconds.
            return new OneDriveClient(new GraphRequest(new GraphRetryStrategy()), baseUri, version, token) { TelemetryService = _telemetryService };
        }
    }
}
