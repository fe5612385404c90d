/*
 * Reserves a free loopback port by starting a TcpListener on port 0 and stopping it, then
 * registers that port with HttpListener. A background loop then answers one request at a time
 * until Dispose closes the listener. The handler sees the method and raw URL with the body;
 * Requests records each exchange for tests to assert on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Sage.Core.Tests
{
    /// <summary>
    /// A tiny HTTP server on 127.0.0.1 that answers each request ("METHOD path-and-query", body) with its handler's (status, body)
    /// and records "METHOD path-and-query body". A 429 carries Retry-After: 0.
    /// </summary>
    internal sealed class FakeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string, (int Status, string Body)> _handler;

        public FakeServer(Func<string, string, (int Status, string Body)> handler)
        {
            _handler = handler;
            // Port 0 lets the operating system choose an unused port; the probe is stopped so
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Uri = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(Uri + "/");
            _listener.Start();
            // Not awaited: the loop runs on the thread pool while the test goes on.
            Task.Run(Serve);
        }

        public string Uri { get; }

        public List<string> Requests { get; } = new List<string>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Close in Dispose makes the pending GetContextAsync throw, which ends the
                    // loop.
                    return;
                }

                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Requests is written on the serving thread while the test thread reads it.
                lock (Requests)
                {
                    // Trim drops the trailing space when the body is empty, giving for example
                    // "GET /v1.0/x".
                    Requests.Add($"{context.Request.HttpMethod} {context.Request.RawUrl} {body}".Trim());
                }

                var (status, text) = _handler(context.Request.HttpMethod + " " + context.Request.RawUrl, body);
                context.Response.StatusCode = status;
                if (status == 429)
                {
                    // A zero Retry-After lets retrying clients try again at once.
                    context.Response.AddHeader("Retry-After", "0");
                }
                // A null body from the handler is sent as an empty response.
                var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
