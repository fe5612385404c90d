// Stand-in for Microsoft Graph, the Azure AD token endpoint (sign-in), the JobHub notification service, the schema
// host and SharePoint's CSOM endpoint: one console server on 127.0.0.1 keeping its state in memory.
// Usage: GraphServer <port> [schema.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: GraphServer <port> [schema.json]");
                return 2;
            }
            var server = new Server(args.Length > 1 ? File.ReadAllText(args[1]) : null);
            var listener = new HttpListener();
            // Plain HTTP on the loopback address only, unlike the HTTPS endpoints of the real
            // services.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => server.Serve(context));
            }
        }
    }

    internal partial class Server
    {
        private const string DefaultSchema = @"{""customer.name"":{""type"":""string"",""maxLength"":60},""customer.contacts"":{""type"":""array""},""supplier.name"":{""type"":""string"",""maxLength"":60}}";

        private readonly Store _store = new Store();
        private readonly Router _top = new Router();
        private readonly Router _graph = new Router();

        public Server(string schemaJson)
        {
            _store.Schema = (JObject)Req.Parse(schemaJson ?? DefaultSchema);
            _top.Map("POST", "/[^/]+/oauth2/token", Token);
            _top.Map("POST", "/jobhub/api/notify", Notify);
            _top.Map("GET", "/jobhub/api/notify", (r, c) => Resp.Ok(_store.Notifications));
            _top.Map("GET", "/schemas/(.+)\\.json", (r, c) => c[0] == "sage-50-global" ? Resp.Ok(_store.Schema) : Resp.Error(404, "BlobNotFound", "The specified blob does not exist."));
            _top.Map("POST", "/sites/([^/]+)/_vti_bin/client\\.svc/ProcessQuery", ProcessQuery);
            foreach (var method in new[] { "GET", "POST", "PUT", "PATCH", "DELETE" })
            {
                _top.Map(method, "/(v1\\.0|beta)(/.*)", Graph);
            }
            MapAdmin();
            MapGraph();
        }

        public void Serve(HttpListenerContext context)
        {
            Resp resp;
            byte[] body;
            try
            {
                var req = new Req(context.Request.HttpMethod, context.Request.RawUrl)
                {
                    Headers = context.Request.Headers,
                    Base = "http://" + context.Request.Url.Authority,
                    Body = ReadAll(context.Request.InputStream)
                };
                // Every request to any of the imitated services runs under one lock on the store,
                // so they are answered one at a time.
                lock (_store)
                {
                    // Paths under /_stub/ are never hit by injected failures. Any other request
                    // first uses up a matching fail rule, if there is one, before routing.
                    resp = (req.Path.StartsWith("/_stub/") ? null : _store.TakeFailure(req)) ?? _top.Dispatch(req);
                    body = resp.Bytes ?? Encoding.UTF8.GetBytes(resp.Json?.ToString(Formatting.None) ?? "");
                }
            }
            catch (Exception ex)
            {
                // Any exception other than HttpError becomes a 500 whose message is the
                // exception's message.
                resp = Resp.Error(500, "generalException", ex.Message);
                body = Encoding.UTF8.GetBytes(resp.Json.ToString(Formatting.None));
            }
            try
            {
                var response = context.Response;
                response.StatusCode = resp.Status;
                foreach (var header in resp.Headers)
                {
                    response.AddHeader(header.Key, header.Value);
                }
                if (body.Length > 0)
                {
                    response.ContentType = resp.Bytes != null ? "application/octet-stream" : "application/json";
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is IOException)
            {
                // the caller has gone
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static Resp Unauthorized() => Resp.Error(401, "InvalidAuthenticationToken", "Access token is empty, unknown or expired.");

        /// <summary>Azure AD v1 token endpoint: any non-empty refresh token, or any user name and password.</summary>
        private Resp Token(Req r, string[] c)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in r.Text.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
            {
                form[WebUtility.UrlDecode(pair[0])] = WebUtility.UrlDecode(pair[1]);
            }
            string Get(string key) => form.TryGetValue(key, out var value) ? value : null;
            var grant = Get("grant_type");
            // Neither client_id nor a client secret is read from the form, so any client is
            // accepted.
            if (grant != "refresh_token" && grant != "password")
            {
                return Resp.Ok(new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = $"grant_type '{grant}' is not supported." }, 400);
            }
            if (grant == "refresh_token" ? string.IsNullOrEmpty(Get("refresh_token")) : string.IsNullOrEmpty(Get("username")) || string.IsNullOrEmpty(Get("password")))
            {
                return Resp.Ok(new JObject { ["error"] = "invalid_grant", ["error_description"] = "The grant is empty." }, 400);
            }
            return Resp.Ok(new JObject
            {
                ["token_type"] = "Bearer",
                ["access_token"] = _store.IssueToken(),
                ["refresh_token"] = "rt-" + Guid.NewGuid().ToString("N"),
                ["expires_in"] = "3600",
                ["resource"] = Get("resource")
            });
        }

        /// <summary>JobHub: records each notification; on "applyroles" it applies the roles at once and marks the group's metadata so.</summary>
        private Resp Notify(Req r, string[] c)
        {
            if (!_store.IsAuthorized(r))
            {
                return Unauthorized();
            }
            var body = r.Json;
            var group = _store.FindGroup((string)body["groupId"]);
            if (group != null && body["resourceTypes"]?.Any(t => (string)t == "applyroles") == true && group.Files.TryGetValue("sageData/_groupMetadata.txt", out var file))
            {
                var metadata = JObject.Parse(Encoding.UTF8.GetString(file.Content));
                metadata["AreRolesApplied"] = true;
                metadata["RoleApplyStartedUtc"] = null;
                file.Content = Encoding.UTF8.GetBytes(metadata.ToString(Formatting.None));
            }
            _store.Notifications.Add(new JObject
            {
                ["groupId"] = body["groupId"],
                ["resourceTypes"] = body["resourceTypes"],
                ["clientId"] = r.Headers["x-client-id"]
            });
            return Resp.Ok(new JObject());
        }

        /// <summary>Test helpers, not part of any real service.</summary>
        private void MapAdmin()
        {
            _top.Map("POST", "/_stub/groups", (r, c) => Resp.Ok(_store.AddGroup(r.Json).Props, 201));
            _top.Map("POST", "/_stub/groups/([^/]+)/members", (r, c) =>
            {
                var member = r.Json;
                member["id"] = (string)member["id"] ?? Guid.NewGuid().ToString();
                _store.Group(c[0]).Members.Add(member);
                return Resp.Ok(member, 201);
            });
            _top.Map("POST", "/_stub/fail", (r, c) =>
            {
                var rule = r.Json;
                _store.Failures.Add(new FailRule { Status = (int?)rule["status"] ?? 500, Count = (int?)rule["count"] ?? 1, Path = (string)rule["path"] ?? "" });
                return Resp.Empty();
            });
            _top.Map("GET", "/_stub/mail", (r, c) => Resp.Ok(_store.Mails));
            _top.Map("GET", "/_stub/groups/([^/]+)/lists/([^/]+)/permissions", (r, c) =>
            {
                var site = _store.Group(c[0]);
                var list = site.List(c[1]);
                return Resp.Ok(new JObject
                {
                    ["hasUniqueRoleAssignments"] = list.UniqueRoles,
                    ["roleAssignments"] = new JArray(RolesOf(site, list).Select(a => a.ToJson()))
                });
            });
        }
    }
}
