// Stand-in for the data behind Microsoft Graph and SharePoint Online: groups with their members, group sites
// (lists, columns, items, role assignments) and group drives, all in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GraphServer
{
    internal class Store
    {
        public const string HostName = "contoso.sharepoint.example";

        public readonly List<Group> Groups = new List<Group>();
        public readonly Dictionary<string, DateTime> Tokens = new Dictionary<string, DateTime>();
        public readonly JArray Notifications = new JArray();
        public readonly JArray Mails = new JArray();
        public readonly List<FailRule> Failures = new List<FailRule>();
        public JObject Schema;

        public Group FindGroup(string id) => Groups.FirstOrDefault(g => string.Equals(g.Id, id, StringComparison.OrdinalIgnoreCase));

        public Group Group(string id) => FindGroup(id) ?? throw new HttpError(Resp.Error(404, "Request_ResourceNotFound", $"Resource '{id}' does not exist or one of its queried reference-property objects are not present."));

        public Group AddGroup(JObject props)
        {
            props["id"] = (string)props["id"] ?? Guid.NewGuid().ToString();
            var group = new Group(props);
            Groups.Add(group);
            return group;
        }

        public string IssueToken()
        {
            // Access tokens are random opaque strings valid for an hour, not signed JWTs as Azure
            // AD issues. Only tokens issued by this store pass IsAuthorized.
            var token = "at-" + Guid.NewGuid().ToString("N");
            Tokens[token] = DateTime.UtcNow.AddHours(1);
            return token;
        }

        public bool IsAuthorized(Req req)
        {
            var header = req.Headers?["Authorization"] ?? "";
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && Tokens.TryGetValue(header.Substring(7).Trim(), out var expires) && expires > DateTime.UtcNow;
        }

        /// <summary>The injected failure for this request, if a /_stub/fail rule matches it.</summary>
        public Resp TakeFailure(Req req)
        {
            var target = req.Path + "?" + Uri.UnescapeDataString(req.RawQuery);
            var rule = Failures.FirstOrDefault(f => target.IndexOf(f.Path ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
            if (rule == null)
            {
                return null;
            }
            // Each rule fires Count times and is then removed. The first rule whose Path occurs
            // anywhere in the path plus decoded query wins, so Path "lists" matches
            // /v1.0/sites/x/lists?$top=5.
            if (--rule.Count <= 0)
            {
                Failures.Remove(rule);
            }
            var codes = new Dictionary<int, string> { [401] = "InvalidAuthenticationToken", [404] = "itemNotFound", [429] = "TooManyRequests", [500] = "generalException", [503] = "serviceNotAvailable" };
            return Resp.Error(rule.Status, codes.TryGetValue(rule.Status, out var code) ? code : "error", "Injected failure");
        }
    }

    internal class FailRule
    {
        public int Status;
        public int Count;
        public string Path;
    }

    internal class Group
    {
        private int _lastPrincipalId = 10;

        public Group(JObject props)
        {
            Props = props;
            var owners = $"{props["displayName"]} Owners";
            SiteUsers[owners] = 3;
            WebRoles.Add(new RoleAssignment { PrincipalId = 3, Login = owners, Roles = { "Administrator" } });
        }

        public JObject Props { get; }
        public string Id => (string)Props["id"];
        public string SiteName => (string)Props["mailNickname"] ?? Id;
        public readonly JArray Members = new JArray();
        public readonly List<SpList> Lists = new List<SpList>();
        public readonly Dictionary<string, DriveFile> Files = new Dictionary<string, DriveFile>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The site's user information list: login name to principal id.</summary>
        public readonly Dictionary<string, int> SiteUsers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public readonly List<RoleAssignment> WebRoles = new List<RoleAssignment>();

        public SpList FindList(string title) => Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase) || l.Id == title);

        public SpList List(string title) => FindList(title) ?? throw HttpError.NotFound($"List '{title}'");

        public int EnsureUser(string login)
        {
            if (!SiteUsers.TryGetValue(login, out var id))
            {
                SiteUsers[login] = id = ++_lastPrincipalId;
            }
            return id;
        }

    }

    internal class SpList
    {
        public string Id = Guid.NewGuid().ToString();
        public string Title;
        public string Description;
        public string Template = "genericList";
        public readonly List<JObject> Columns = new List<JObject> { Column("Title", new JObject { ["text"] = new JObject { ["maxLength"] = 255, ["allowMultipleLines"] = false } }) };
        public readonly SortedDictionary<int, JObject> Items = new SortedDictionary<int, JObject>();
        public int LastId;
        public bool UniqueRoles;
        public readonly List<RoleAssignment> Roles = new List<RoleAssignment>();

        public static JObject Column(string name, JObject props)
        {
            props["id"] = Guid.NewGuid().ToString();
            props["name"] = name;
            props["displayName"] = (string)props["displayName"] ?? name;
            return props;
        }

        public JObject FindColumn(string name) => Columns.FirstOrDefault(c => (string)c["name"] == name);

        public JObject ToJson() => new JObject
        {
            ["id"] = Id,
            ["displayName"] = Title,
            ["description"] = Description ?? "",
            ["list"] = new JObject { ["template"] = Template },
            ["columns"] = new JArray(Columns.Select(c => c.DeepClone()))
        };

        public JObject ItemJson(int id, bool withFields)
        {
            var item = new JObject { ["id"] = id.ToString() };
            if (withFields)
            {
                item["fields"] = Items[id].DeepClone();
            }
            return item;
        }

        /// <summary>Merges fields into item <paramref name="id"/> (0 makes a new item, whose id is set);
        /// gives the reason when a field is unknown or a unique column would hold a duplicate.</summary>
        public string Write(ref int id, JObject fields)
        {
            var merged = id == 0 ? new JObject() : (JObject)Items[id].DeepClone();
            foreach (var field in fields.Properties())
            {
                if (FindColumn(field.Name) == null)
                {
                    return $"Field '{field.Name}' is not recognized";
                }
                if (field.Value.Type == JTokenType.Null)
                {
                    merged.Remove(field.Name);
                }
                else
                {
                    merged[field.Name] = field.Value.DeepClone();
                }
            }
            var self = id;
            foreach (var name in Columns.Where(c => (bool?)c["enforceUniqueValues"] == true).Select(c => (string)c["name"]))
            {
                if (merged[name] != null && Items.Any(i => i.Key != self && OData.Same(i.Value[name], merged[name])))
                {
                    return $"The list item could not be added or updated because duplicate values were found in the following field(s) in the list: [{name}].";
                }
            }
            if (id == 0)
            {
                id = ++LastId;
            }
            Items[id] = merged;
            return null;
        }
    }

    internal class RoleAssignment
    {
        public int PrincipalId;
        public string Login;
        public readonly List<string> Roles = new List<string>();

        public JObject ToJson() => new JObject { ["principalId"] = PrincipalId, ["loginName"] = Login, ["roles"] = new JArray(Roles) };
    }

    internal class DriveFile
    {
        public readonly string Id = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public byte[] Content;
    }
}
