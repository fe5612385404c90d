// Stand-in for the Microsoft Graph v1.0 routes the program calls: groups and members, group sites with lists,
// columns and items, group drive files, sendMail and $batch.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphServer
{
    internal partial class Server
    {
        private const int BatchLimit = 20;

        private Resp Graph(Req r, string[] c)
        {
            if (!_store.IsAuthorized(r))
            {
                return Unauthorized();
            }
            r.Prefix = "/" + c[0];
            r.Path = c[1];
            r.RawPath = r.RawPath.Substring(r.Prefix.Length);
            return _graph.Dispatch(r);
        }

        private void MapGraph()
        {
            const string G = "/groups/([^/]+)", L = G + "/sites/root/lists", T = L + "/([^/]+)", I = T + "/items/([^/]+)", D = G + "/drive/root:/(.+?)";
            _graph.Map("GET", "/sites/root", (r, c) => Resp.Ok(new JObject { ["siteCollection"] = new JObject { ["hostname"] = Store.HostName } }));
            _graph.Map("GET", "/groups", (r, c) => OData.Page(r, OData.Filter(_store.Groups.Select(g => g.Props), r.Q("$filter"))));
            _graph.Map("POST", "/groups", CreateGroup);
            _graph.Map("PATCH", G, (r, c) =>
            {
                var props = _store.Group(c[0]).Props;
                foreach (var p in r.Json.Properties().Where(p => p.Name != "id"))
                {
                    props[p.Name] = p.Value.DeepClone();
                }
                return Resp.Empty();
            });
            _graph.Map("GET", G + "/members", (r, c) => OData.Page(r, _store.Group(c[0]).Members));
            // Only the site name is returned, while Microsoft Graph returns the full site resource
            // with its id, web URL and other properties.
            _graph.Map("GET", G + "/sites/root", (r, c) => Resp.Ok(new JObject { ["name"] = _store.Group(c[0]).SiteName }));
            _graph.Map("GET", L, (r, c) => OData.Page(r, _store.Group(c[0]).Lists.Select(l => l.ToJson())));
            _graph.Map("POST", L, CreateList);
            _graph.Map("GET", T, (r, c) => Resp.Ok(_store.Group(c[0]).List(c[1]).ToJson()));
            _graph.Map("DELETE", T, (r, c) =>
            {
                var site = _store.Group(c[0]);
                site.Lists.Remove(site.List(c[1]));
                return Resp.Empty();
            });
            _graph.Map("GET", T + "/columns", (r, c) => OData.Page(r, _store.Group(c[0]).List(c[1]).Columns));
            _graph.Map("POST", T + "/columns", (r, c) => Resp.Ok(AddColumn(_store.Group(c[0]).List(c[1]), r.Json), 201));
            _graph.Map("GET", T + "/items", (r, c) =>
            {
                var list = _store.Group(c[0]).List(c[1]);
                var expand = r.Expand("fields");
                var items = OData.Filter(list.Items.Keys.Select(id => list.ItemJson(id, true)), r.Q("$filter"));
                return OData.Page(r, items.Select(item => expand ? item : list.ItemJson(int.Parse((string)item["id"]), false)));
            });
            _graph.Map("POST", T + "/items", (r, c) => WriteItem(r, _store.Group(c[0]).List(c[1]), null));
            _graph.Map("GET", I, (r, c) =>
            {
                var list = _store.Group(c[0]).List(c[1]);
                return Resp.Ok(list.ItemJson(ItemId(list, c[2]), r.Expand("fields")));
            });
            _graph.Map("PATCH", I, (r, c) => WriteItem(r, _store.Group(c[0]).List(c[1]), c[2]));
            _graph.Map("DELETE", I, (r, c) =>
            {
                var list = _store.Group(c[0]).List(c[1]);
                list.Items.Remove(ItemId(list, c[2]));
                return Resp.Empty();
            });
            _graph.Map("PUT", D + ":/content", PutFile);
            _graph.Map("GET", D + ":/content", (r, c) => new Resp { Bytes = File(_store.Group(c[0]), c[1]).Content });
            _graph.Map("GET", D + ":/children", Children);
            _graph.Map("GET", G + "/drive/root/children", Children);
            _graph.Map("DELETE", G + "/drive/root:/(.+)", DeleteFile);
            _graph.Map("POST", "/me/sendMail", (r, c) =>
            {
                // The message is only added to the store's mail list; nothing is delivered.
                _store.Mails.Add(r.Json["message"] ?? throw HttpError.Invalid("message is required"));
                return Resp.Empty(202);
            });
            _graph.Map("POST", "/\\$batch", Batch);
        }

        private Resp CreateGroup(Req r, string[] c)
        {
            var props = r.Json;
            // Only displayName and mailNickname are checked; Microsoft Graph also requires
            // mailEnabled and securityEnabled when a group is created.
            if (string.IsNullOrEmpty((string)props["displayName"]) || string.IsNullOrEmpty((string)props["mailNickname"]))
            {
                return Resp.Error(400, "Request_BadRequest", "displayName and mailNickname are required.");
            }
            props.Remove("id");
            return Resp.Ok(_store.AddGroup(props).Props, 201);
        }

        private Resp CreateList(Req r, string[] c)
        {
            var site = _store.Group(c[0]);
            var body = r.Json;
            var title = (string)body["displayName"];
            if (string.IsNullOrEmpty(title))
            {
                throw HttpError.Invalid("displayName is required.");
            }
            if (site.FindList(title) != null)
            {
                return Resp.Error(409, "nameAlreadyExists", $"A list with the name '{title}' already exists.");
            }
            var list = new SpList { Title = title, Description = (string)body["description"], Template = (string)body["list"]?["template"] ?? "genericList" };
            foreach (var column in (body["columns"] as JArray ?? new JArray()).OfType<JObject>())
            {
                AddColumn(list, column);
            }
            site.Lists.Add(list);
            return Resp.Ok(list.ToJson(), 201);
        }

        private static JObject AddColumn(SpList list, JObject column)
        {
            var name = (string)column["name"] ?? (string)column["displayName"];
            if (string.IsNullOrEmpty(name))
            {
                throw HttpError.Invalid("name is required.");
            }
            if (list.FindColumn(name) != null)
            {
                throw new HttpError(Resp.Error(409, "nameAlreadyExists", $"A column with the name '{name}' already exists."));
            }
            var added = SpList.Column(name, (JObject)column.DeepClone());
            list.Columns.Add(added);
            return added;
        }

        private static int ItemId(SpList list, string id) =>
            int.TryParse(id, out var n) && list.Items.ContainsKey(n) ? n : throw HttpError.NotFound($"Item '{id}'");

        private static Resp WriteItem(Req r, SpList list, string itemId)
        {
            var id = itemId == null ? 0 : ItemId(list, itemId);
            var error = list.Write(ref id, r.Json.GetValue("fields", StringComparison.OrdinalIgnoreCase) as JObject ?? new JObject());
            if (error != null)
            {
                throw HttpError.Invalid(error);
            }
            return Resp.Ok(list.ItemJson(id, true), itemId == null ? 201 : 200);
        }

        private static DriveFile File(Group site, string path) =>
            site.Files.TryGetValue(path.Trim('/'), out var file) ? file : throw HttpError.NotFound($"Item '{path}'");

        /// <summary>
        /// Every file reports application/octet-stream, whereas Microsoft Graph gives the MIME type
        /// of the actual file.
        /// </summary>
        private static JObject DriveItem(string path, DriveFile file) => new JObject
        {
            ["id"] = file.Id,
            ["name"] = path.Substring(path.LastIndexOf('/') + 1),
            ["size"] = file.Content.Length,
            ["file"] = new JObject { ["mimeType"] = "application/octet-stream" }
        };

        private Resp PutFile(Req r, string[] c)
        {
            var site = _store.Group(c[0]);
            var path = c[1].Trim('/');
            var existed = site.Files.TryGetValue(path, out var file);
            file = file ?? new DriveFile();
            file.Content = r.Body ?? new byte[0];
            site.Files[path] = file;
            return Resp.Ok(DriveItem(path, file), existed ? 200 : 201);
        }

        private Resp Children(Req r, string[] c)
        {
            var site = _store.Group(c[0]);
            var prefix = c.Length > 1 ? c[1].Trim('/') + "/" : "";
            var entries = site.Files.Where(f => f.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f.Key).ToList();
            if (entries.Count == 0 && prefix.Length > 0)
            {
                throw HttpError.NotFound($"Item '{c[1]}'");
            }
            // Folders are not stored; they are built from path prefixes, with an id hashed from
            // the path, while Microsoft Graph keeps folders as drive items with ids of their own.
            var children = entries.GroupBy(f => f.Key.Substring(prefix.Length).Split('/')[0], StringComparer.OrdinalIgnoreCase).Select(g =>
                g.Count() == 1 && g.First().Key.Length == prefix.Length + g.Key.Length
                    ? DriveItem(g.First().Key, g.First().Value)
                    : new JObject { ["id"] = (prefix + g.Key).GetHashCode().ToString("X8"), ["name"] = g.Key, ["folder"] = new JObject { ["childCount"] = g.Count() } });
            return OData.Page(r, children);
        }

        private Resp DeleteFile(Req r, string[] c)
        {
            var site = _store.Group(c[0]);
            var path = c[1].Trim('/');
            var doomed = site.Files.Keys.Where(k => string.Equals(k, path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList();
            if (doomed.Count == 0)
            {
                throw HttpError.NotFound($"Item '{c[1]}'");
            }
            doomed.ForEach(k => site.Files.Remove(k));
            return Resp.Empty();
        }

        /// <summary>JSON batching: each sub-request goes to the same handlers, relative to the version root.</summary>
        private Resp Batch(Req r, string[] c)
        {
            var requests = r.Json.GetValue("requests", StringComparison.OrdinalIgnoreCase) as JArray ?? throw HttpError.Invalid("requests is required.");
            if (requests.Count > BatchLimit)
            {
                return Resp.Error(400, "BadRequest", $"The number of batch requests exceeded the limit of {BatchLimit}.");
            }
            var responses = new JArray();
            // Sub-requests run one after another in array order, and dependsOn is never read;
            // Microsoft Graph may run them in any order unless dependsOn links them.
            foreach (var sub in requests.OfType<JObject>())
            {
                string Get(string name) => (string)sub.GetValue(name, StringComparison.OrdinalIgnoreCase);
                var body = sub.GetValue("body", StringComparison.OrdinalIgnoreCase);
                var url = Get("url") ?? "";
                var req = new Req(Get("method") ?? "GET", url.StartsWith("/") ? url : "/" + url)
                {
                    Headers = r.Headers,
                    Base = r.Base,
                    Prefix = r.Prefix,
                    Body = body == null || body.Type == JTokenType.Null ? null : Encoding.UTF8.GetBytes(body.ToString(Formatting.None))
                };
                var resp = _store.TakeFailure(req) ?? _graph.Dispatch(req);
                var answer = new JObject { ["id"] = Get("id"), ["status"] = resp.Status };
                if (resp.Headers.Count > 0)
                {
                    answer["headers"] = JObject.FromObject(resp.Headers);
                }
                if (resp.Json != null)
                {
                    answer["body"] = resp.Json.DeepClone();
                }
                responses.Add(answer);
            }
            return Resp.Ok(new JObject { ["responses"] = responses });
        }
    }
}
