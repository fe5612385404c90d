/*
 * Starts a local HTTP server process on a free loopback port, points the static Graph
 * configuration at it, and signs in once with a password grant to get tokens. The constructor
 * works in a fixed order: it picks the port, starts the process, waits for the process's first
 * output line, and only then sets the configuration and sends the sign-in request. Send is the one
 * path to the server that carries the bearer token, and Json, GetFile, PutFile and ListIds all
 * build on it. Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Core.Microsoft.Graph.Client;

namespace Sage.OverDrive.Office365.Tests
{
    /// <summary>
    /// The stand-in Graph server on a free 127.0.0.1 port, the settings pointed at it, and a signed-in caller of it
    /// </summary>
    public sealed class GraphServerFixture : IDisposable
    {
        /// <summary>
        /// One static client serves every fixture instance, so the bearer token is set on each
        /// request rather than on the client.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private readonly Process _server;
        private readonly string _accessToken;

        public GraphServerFixture()
        {
            // Binding to port 0 makes the OS choose an unused port. The port is read back and then
            // released so the server process can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = "http://127.0.0.1:" + port;

            // Walks up from the test output folder until a folder holding the built server
            // executable is found. If no ancestor has it, dir becomes null past the root and the
            // loop throws a NullReferenceException.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "GraphServer", "bin", "Debug", "GraphServer.exe")))
            {
                dir = dir.Parent;
            }
            // The port is passed as the executable's argument, and standard output is redirected
            // so the fixture can read it.
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(dir.FullName, "stubs", "GraphServer", "bin", "Debug", "GraphServer.exe")}\" {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes a first line, so no request below is sent before the
            // process has produced output. The text of the line is discarded.
            _server.StandardOutput.ReadLine();

            // These settings are static, so every Graph-related address in the test process now
            // goes to the local server, with the job hub under /jobhub and schemas under
            // /schemas/.
            GraphConfig.GraphApiUri = Uri;
            GraphConfig.AzureAdUri = Uri;
            GraphConfig.JobHubApiUrl = Uri + "/jobhub";
            GraphConfig.SchemaBaseUri = Uri + "/schemas/";

            // Constructors cannot await, so the sign-in is run synchronously with .Result.
            var signIn = Http.PostAsync(Uri + "/common/oauth2/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "admin@example.com", ["password"] = "secret", ["resource"] = Uri
            })).Result.Content.ReadAsStringAsync().Result;
            // The refresh token is public for tests that build a token cache. The access token
            // stays private and is sent as Bearer by Send.
            RefreshToken = (string)JObject.Parse(signIn)["refresh_token"];
            _accessToken = (string)JObject.Parse(signIn)["access_token"];
        }

        public string Uri { get; }

        public string RefreshToken { get; }

        /// <summary>
        /// Sends a request (a JSON body, or bytes as they are) and returns the answer
        /// </summary>
        public async Task<HttpResponseMessage> Send(string method, string path, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Uri + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            if (body != null)
            {
                // A byte array is sent unchanged. Any other object, anonymous ones included, is
                // serialized to UTF-8 JSON.
                request.Content = body is byte[] bytes ? new ByteArrayContent(bytes) : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return await Http.SendAsync(request);
        }

        /// <summary>
        /// The JSON answer, or null when the call failed
        /// </summary>
        public async Task<JToken> Json(string method, string path, object body = null)
        {
            var response = await Send(method, path, body);
            var text = await response.Content.ReadAsStringAsync();
            // A failed call and an empty successful body both give null. A successful body that is
            // not JSON makes JToken.Parse throw.
            return response.IsSuccessStatusCode && text.Length > 0 ? JToken.Parse(text) : null;
        }

        /// <summary>
        /// The content of a group drive file, or null
        /// </summary>
        public async Task<byte[]> GetFile(string groupId, string path)
        {
            var response = await Send("GET", $"/v1.0/groups/{groupId}/drive/root:/{path}:/content");
            // Any non-success status gives null instead of throwing.
            return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
        }

        public Task PutFile(string groupId, string path, object content)
        {
            return Send("PUT", $"/v1.0/groups/{groupId}/drive/root:/{path}:/content", content);
        }

        /// <summary>
        /// The od_id values of a group list's items, or null when there is no such list
        /// </summary>
        public async Task<string[]> ListIds(string groupId, string list)
        {
            var items = await Json("GET", $"/v1.0/groups/{groupId}/sites/root/lists/{list}/items?expand=fields");
            // Null from Json passes straight through. Otherwise each item's od_id field is read
            // and sorted with the default string comparer, so tests can compare against a fixed
            // ordered array.
            return items?["value"].Select(i => (string)i["fields"]["od_id"]).OrderBy(id => id).ToArray();
        }

        public void Dispose()
        {
            // The process is killed without waiting for it to exit before its handle is released.
            _server.Kill();
            _server.Dispose();
        }
    }
}
