// Stand-in for the SharePoint client object model (CSOM) runtime: a context queues operations on its client objects
// and ExecuteQuery POSTs them as JSON to {site}/_vti_bin/client.svc/ProcessQuery, then fills the loaded objects.
// The setting Microsoft.SharePoint.Client.ServerUri (environment variable, else appSettings) replaces the scheme
// and host of the site URL, so that a local server can answer.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    internal interface ILoadable
    {
        JObject LoadOperation();

        void Fill(JToken result);
    }

    internal sealed class Disposer : IDisposable
    {
        private readonly Action _onDispose;

        public Disposer(Action onDispose) { _onDispose = onDispose; }

        public void Dispose() => _onDispose?.Invoke();
    }

    public class ClientRuntimeContext : IDisposable
    {
        private const string ServerUriSetting = "Microsoft.SharePoint.Client.ServerUri";

        private readonly JArray _operations = new JArray();
        private readonly Stack<JArray> _targets = new Stack<JArray>();
        private Dictionary<string, Action<JToken>> _callbacks = new Dictionary<string, Action<JToken>>();
        private int _nextId;

        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl;
            _targets.Push(_operations);
        }

        public string Url { get; }

        public void Dispose() { }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
        {
            var loadable = (ILoadable)clientObject;
            // The retrieval expressions are ignored and the server decides what to return, whereas
            // CSOM loads only the requested properties.
            Queue(loadable.LoadOperation(), loadable.Fill);
        }

        /// <summary>Sends the queued operations; they stay queued when the request fails, so it can be retried.</summary>
        public void ExecuteQuery()
        {
            var request = (HttpWebRequest)WebRequest.Create(ServiceUrl());
            request.Method = "POST";
            request.ContentType = "application/json";
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor(request)));
            // The query is sent as a JSON list of operations, not as the XML request body that
            // CSOM sends.
            var body = Encoding.UTF8.GetBytes(new JObject { ["ops"] = _operations.DeepClone() }.ToString(Formatting.None));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            JObject answer;
            using (var response = request.GetResponse())
            using (var reader = new JsonTextReader(new StreamReader(response.GetResponseStream())) { DateParseHandling = DateParseHandling.None })
            {
                answer = JObject.Load(reader);
            }
            var callbacks = _callbacks;
            _operations.Clear();
            _callbacks = new Dictionary<string, Action<JToken>>();
            foreach (var result in (JObject)answer["results"])
            {
                if (callbacks.TryGetValue(result.Key, out var fill))
                {
                    fill(result.Value);
                }
            }
            if (answer["error"] is JObject error)
            {
                // A server error is raised as InvalidOperationException after the results have
                // been filled in, where CSOM throws ServerException.
                throw new InvalidOperationException($"{error["type"]}: {error["message"]}");
            }
        }

        internal void Queue(JObject operation, Action<JToken> onResult = null)
        {
            var id = (_nextId++).ToString();
            operation["id"] = id;
            _targets.Peek().Add(operation);
            if (onResult != null)
            {
                _callbacks[id] = onResult;
            }
        }

        /// <summary>Queues into <paramref name="target"/> (a scope's try or catch block) until disposed.</summary>
        internal IDisposable QueueInto(JArray target)
        {
            _targets.Push(target);
            return new Disposer(() => _targets.Pop());
        }

        private string ServiceUrl()
        {
            var server = Environment.GetEnvironmentVariable(ServerUriSetting);
            if (string.IsNullOrEmpty(server))
            {
                server = ConfigurationManager.AppSettings[ServerUriSetting];
            }
            var url = Url.TrimEnd('/');
            if (!string.IsNullOrEmpty(server))
            {
                url = server.TrimEnd('/') + new Uri(url).AbsolutePath;
            }
            return url + "/_vti_bin/client.svc/ProcessQuery";
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
            Web = new Web(this);
        }

        public Web Web { get; }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor executor) { WebRequestExecutor = executor; }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    public class WebRequestExecutor
    {
        public WebRequestExecutor(HttpWebRequest request) { WebRequest = request; }

        public HttpWebRequest WebRequest { get; }

        public WebHeaderCollection RequestHeaders => WebRequest.Headers;
    }

    /// <summary>Operations queued inside StartTry run on the server; if one fails, those inside StartCatch run instead
    /// of failing the whole query, and the failure is reported here.</summary>
    public class ExceptionHandlingScope
    {
        private readonly ClientRuntimeContext _context;
        private JObject _scope;

        public ExceptionHandlingScope(ClientRuntimeContext context) { _context = context; }

        public bool HasException { get; private set; }

        public string ServerErrorTypeName { get; private set; }

        public string ErrorMessage { get; private set; }

        public IDisposable StartScope()
        {
            _scope = new JObject { ["op"] = "scope", ["try"] = new JArray(), ["catch"] = new JArray() };
            _context.Queue(_scope, result =>
            {
                HasException = (bool)result["hasException"];
                ServerErrorTypeName = (string)result["serverErrorTypeName"];
                ErrorMessage = (string)result["errorMessage"];
            });
            // Disposing the returned object does nothing, unlike CSOM, where disposing StartScope
            // closes the scope.
            return new Disposer(null);
        }

        public IDisposable StartTry() => _context.QueueInto((JArray)_scope["try"]);

        public IDisposable StartCatch() => _context.QueueInto((JArray)_scope["catch"]);
    }
}
