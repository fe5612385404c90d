// Stand-in for Microsoft Graph and its neighbour services: requests, responses, routing, OData $filter and paging.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphServer
{
    internal class Req
    {
        public string Method;
        public string RawPath;
        public string RawQuery = "";
        public byte[] Body;
        public NameValueCollection Headers;
        /// <summary>Scheme and authority of the server, e.g. http://127.0.0.1:5000.</summary>
        public string Base;
        /// <summary>The Graph version segment, e.g. /v1.0 (empty outside Graph).</summary>
        public string Prefix = "";
        public string Path;

        public Req(string method, string rawUrl)
        {
            Method = method.ToUpperInvariant();
            var q = rawUrl.IndexOf('?');
            RawPath = q < 0 ? rawUrl : rawUrl.Substring(0, q);
            RawQuery = q < 0 ? "" : rawUrl.Substring(q + 1);
            Path = Uri.UnescapeDataString(RawPath);
        }

        public string Q(string name)
        {
            foreach (var part in RawQuery.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = part.IndexOf('=');
                var key = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq));
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
                }
            }
            return null;
        }

        public string Text => Body == null ? "" : Encoding.UTF8.GetString(Body);

        public JObject Json
        {
            get
            {
                try
                {
                    return Body == null || Body.Length == 0 ? new JObject() : (JObject)Parse(Text);
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidCastException)
                {
                    throw new HttpError(Resp.Error(400, "BadRequest", "Invalid JSON body: " + ex.Message));
                }
            }
        }

        public bool Expand(string what) => ((Q("$expand") ?? Q("expand")) ?? "").Contains(what);

        /// <summary>Parses JSON keeping date-like strings as strings.</summary>
        public static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }
    }

    internal class Resp
    {
        public int Status = 200;
        public JToken Json;
        public byte[] Bytes;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Resp Ok(JToken json, int status = 200) => new Resp { Status = status, Json = json };

        public static Resp Empty(int status = 204) => new Resp { Status = status };

        public static Resp Error(int status, string code, string message)
        {
            var resp = Ok(new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }, status);
            if (status == 429)
            {
                // Retry-After is always one second here, whereas Graph chooses the delay itself.
                resp.Headers["Retry-After"] = "1";
            }
            return resp;
        }
    }

    /// <summary>Thrown by a handler to answer with an error.</summary>
    internal class HttpError : Exception
    {
        public HttpError(Resp resp) : base(resp.Status.ToString()) { Resp = resp; }

        public Resp Resp { get; }

        public static HttpError NotFound(string what) => new HttpError(Resp.Error(404, "itemNotFound", what + " not found"));

        public static HttpError Invalid(string message) => new HttpError(Resp.Error(400, "invalidRequest", message));
    }

    internal class Router
    {
        private readonly List<Tuple<string, Regex, Func<Req, string[], Resp>>> _routes = new List<Tuple<string, Regex, Func<Req, string[], Resp>>>();

        public void Map(string method, string pattern, Func<Req, string[], Resp> handler) =>
            _routes.Add(Tuple.Create(method, new Regex("^" + pattern + "$", RegexOptions.IgnoreCase), handler));

        public Resp Dispatch(Req req)
        {
            try
            {
                foreach (var route in _routes.Where(r => r.Item1 == req.Method))
                {
                    var m = route.Item2.Match(req.Path);
                    if (m.Success)
                    {
                        return route.Item3(req, m.Groups.Cast<System.Text.RegularExpressions.Group>().Skip(1).Select(g => g.Value).ToArray());
                    }
                }
                return Resp.Error(400, "BadRequest", $"Unsupported request {req.Method} {req.Path}");
            }
            catch (HttpError e)
            {
                return e.Resp;
            }
        }
    }

    internal static class OData
    {
        /// <summary>
        /// Only "path eq literal" conditions joined by "and" are accepted, and anything else is
        /// answered with 400 by Filter; Graph also supports operators such as ne, gt, startswith
        /// and or.
        /// </summary>
        private static readonly Regex Condition = new Regex(@"^\s*([\w/.@]+)\s+eq\s+('(?:[^']|'')*'|true|false|null|-?[\d.]+)\s*$", RegexOptions.IgnoreCase);

        /// <summary>Filters on "path eq literal" conditions joined by "and" (paths like fields/od_id).</summary>
        public static IEnumerable<JObject> Filter(IEnumerable<JObject> source, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return source;
            }
            var conditions = Regex.Split(filter, @"\s+and\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase).Select(c =>
            {
                var m = Condition.Match(c);
                if (!m.Success)
                {
                    throw new HttpError(Resp.Error(400, "BadRequest", "Unsupported filter: " + c));
                }
                var literal = m.Groups[2].Value;
                var value = literal.StartsWith("'") ? new JValue(literal.Substring(1, literal.Length - 2).Replace("''", "'")) : JToken.Parse(literal.ToLowerInvariant());
                return Tuple.Create(m.Groups[1].Value.Split('/'), value);
            }).ToList();
            return source.Where(o => conditions.All(c => Same(c.Item1.Aggregate((JToken)o, (t, p) => (t as JObject)?.GetValue(p, StringComparison.OrdinalIgnoreCase)), c.Item2)));
        }

        /// <summary>Value equality as SharePoint and Azure AD compare: strings without regard to case.</summary>
        public static bool Same(JToken a, JToken b)
        {
            if (a?.Type == JTokenType.String && b?.Type == JTokenType.String)
            {
                return string.Equals((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
            }
            return JToken.DeepEquals(a ?? JValue.CreateNull(), b ?? JValue.CreateNull());
        }

        /// <summary>One page of a collection with an absolute @odata.nextLink when more remain.</summary>
        public static Resp Page(Req req, IEnumerable<JToken> all)
        {
            var size = int.TryParse(req.Q("$top"), out var top) && top > 0 ? top : 100;
            // The skip token is a plain item offset. With $top=2 and $skiptoken=4 the page holds
            // items 4 and 5 and the next link carries $skiptoken=6, whereas Graph's skip tokens
            // are opaque strings.
            var skip = int.TryParse(req.Q("$skiptoken"), out var s) ? s : 0;
            var page = all.Skip(skip).Take(size + 1).ToList();
            var result = new JObject { ["value"] = new JArray(page.Take(size).Select(t => t.DeepClone())) };
            if (page.Count > size)
            {
                var query = req.RawQuery.Split('&').Where(p => p.Length > 0 && !Uri.UnescapeDataString(p).StartsWith("$skiptoken=", StringComparison.OrdinalIgnoreCase));
                result["@odata.nextLink"] = $"{req.Base}{req.Prefix}{req.RawPath}?{string.Join("&", query.Concat(new[] { "$skiptoken=" + (skip + size) }))}";
            }
            return Resp.Ok(result);
        }
    }
}
