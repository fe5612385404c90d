// Stand-in for SharePoint Online's client object model endpoint ({site}/_vti_bin/client.svc/ProcessQuery) in the
// JSON form the stand-in Microsoft.SharePoint.Client library sends: {"ops":[{"id","op",...}]} applied in order to the
// group site; answers {"results":{"<id>":value},"error":{"type","message"}|null}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace GraphServer
{
    internal partial class Server
    {
        private const string SPException = "Microsoft.SharePoint.SPException";
        private const string ArgumentException = "System.ArgumentException";

        private class CsomError : Exception
        {
            public CsomError(string type, string message) : base(message) { Type = type; }

            public string Type { get; }
        }

        private Resp ProcessQuery(Req r, string[] c)
        {
            if (!_store.IsAuthorized(r))
            {
                return Unauthorized();
            }
            var site = _store.Groups.FirstOrDefault(g => string.Equals(g.SiteName, c[0], StringComparison.OrdinalIgnoreCase)) ?? throw HttpError.NotFound($"Site '{c[0]}'");
            var results = new JObject();
            var answer = new JObject { ["results"] = results, ["error"] = null };
            try
            {
                Run(site, r.Json["ops"] as JArray, results);
            }
            catch (CsomError e)
            {
                answer["error"] = new JObject { ["type"] = e.Type, ["message"] = e.Message };
            }
            return Resp.Ok(answer);
        }

        private void Run(Group site, JArray ops, JObject results)
        {
            foreach (var op in (ops ?? new JArray()).OfType<JObject>())
            {
                results[(string)op["id"]] = Apply(site, op, results);
            }
        }

        private JToken Apply(Group site, JObject op, JObject results)
        {
            var title = (string)op["list"];
            SpList list;
            switch ((string)op["op"])
            {
                case "scope":
                    try
                    {
                        Run(site, (JArray)op["try"], results);
                        return new JObject { ["hasException"] = false };
                    }
                    catch (CsomError e)
                    {
                        Run(site, (JArray)op["catch"], results);
                        return new JObject { ["hasException"] = true, ["serverErrorTypeName"] = e.Type, ["errorMessage"] = e.Message };
                    }
                // Loading the web yields null here, unlike SharePoint, which returns the web's
                // properties.
                case "loadWeb":
                    return null;
                case "loadLists":
                    return new JArray(site.Lists.Select(l => new JObject { ["title"] = l.Title, ["description"] = l.Description }));
                case "loadList":
                    list = CsomList(site, title);
                    return new JObject
                    {
                        ["title"] = list.Title,
                        ["description"] = list.Description,
                        ["fields"] = new JArray(list.Columns.Select(f => f["displayName"])),
                        ["roleAssignments"] = new JArray(RolesOf(site, list).Select(a => a.PrincipalId))
                    };
                case "loadItems":
                    return LoadItems(CsomList(site, title), (string)op["viewXml"]);
                case "addList":
                    if (site.FindList(title) != null)
                    {
                        throw new CsomError(SPException, "A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
                    }
                    site.Lists.Add(new SpList { Title = title, Description = (string)op["description"] });
                    return null;
                case "deleteList":
                    site.Lists.Remove(CsomList(site, title));
                    return null;
                case "addField":
                    AddField(CsomList(site, title), (string)op["schemaXml"]);
                    return null;
                case "addItem":
                case "updateItem":
                    list = CsomList(site, title);
                    var id = (int?)op["itemId"] ?? 0;
                    var error = id != 0 && !list.Items.ContainsKey(id) ? "Item does not exist. It may have been deleted by another user." : list.Write(ref id, (JObject)op["fields"]);
                    if (error != null)
                    {
                        throw new CsomError(SPException, error);
                    }
                    return id;
                case "deleteItem":
                    if (!CsomList(site, title).Items.Remove((int)op["itemId"]))
                    {
                        throw new CsomError(ArgumentException, "Item does not exist. It may have been deleted by another user.");
                    }
                    return null;
                case "breakInheritance":
                    list = CsomList(site, title);
                    if (!list.UniqueRoles)
                    {
                        list.UniqueRoles = true;
                        if ((bool)op["copy"])
                        {
                            list.Roles.AddRange(site.WebRoles.Select(a => Copy(a, a.Roles)));
                        }
                    }
                    return null;
                case "ensureUser":
                    return EnsureUser(site, (string)op["login"]);
                case "addRoleAssignment":
                    var roles = RoleTarget(site, title);
                    var login = (string)op["login"];
                    var principal = EnsureUser(site, login);
                    var assignment = roles.FirstOrDefault(a => a.PrincipalId == principal);
                    if (assignment == null)
                    {
                        roles.Add(assignment = new RoleAssignment { PrincipalId = principal, Login = login });
                    }
                    assignment.Roles.AddRange(op["roles"].Values<string>().Except(assignment.Roles).ToList());
                    return principal;
                case "deleteRoleAssignment":
                    var principalId = (int)op["principalId"];
                    if (RoleTarget(site, title).RemoveAll(a => a.PrincipalId == principalId) == 0)
                    {
                        throw new CsomError(ArgumentException, $"Cannot find a role assignment for the principal with id {principalId}.");
                    }
                    return null;
                default:
                    throw new CsomError("Microsoft.SharePoint.Client.InvalidClientQueryException", $"Unknown operation '{op["op"]}'.");
            }
        }

        private static RoleAssignment Copy(RoleAssignment a, IEnumerable<string> roles)
        {
            var copy = new RoleAssignment { PrincipalId = a.PrincipalId, Login = a.Login };
            copy.Roles.AddRange(roles);
            return copy;
        }

        private static SpList CsomList(Group site, string title) =>
            site.FindList(title) ?? throw new CsomError(ArgumentException, $"List '{title}' does not exist at site with URL 'https://{Store.HostName}/sites/{site.SiteName}'.");

        private static List<RoleAssignment> RolesOf(Group site, SpList list) => list.UniqueRoles ? list.Roles : site.WebRoles;

        /// <summary>The web's role assignments (no title) or a list's own, which it has only once inheritance is broken.</summary>
        private static List<RoleAssignment> RoleTarget(Group site, string title)
        {
            if (title == null)
            {
                return site.WebRoles;
            }
            var list = CsomList(site, title);
            return list.UniqueRoles ? list.Roles : throw new CsomError(SPException, "This operation is not allowed on an object that inherits permissions.");
        }

        /// <summary>Resolves a login against the site's users and the directory's groups.</summary>
        private int EnsureUser(Group site, string login)
        {
            var known = site.SiteUsers.ContainsKey(login ?? "")
                || _store.Groups.Any(g => new[] { "displayName", "mailNickname", "mail", "id" }.Any(k => string.Equals((string)g.Props[k], login, StringComparison.OrdinalIgnoreCase)));
            if (!known)
            {
                throw new CsomError(SPException, $"The specified user {login} could not be found.");
            }
            return site.EnsureUser(login);
        }

        private static void AddField(SpList list, string schemaXml)
        {
            var xml = XElement.Parse(schemaXml);
            var name = (string)xml.Attribute("Name") ?? (string)xml.Attribute("DisplayName");
            if (list.FindColumn(name) != null)
            {
                throw new CsomError(SPException, $"A duplicate field name \"{name}\" was found.");
            }
            var type = (string)xml.Attribute("Type");
            var column = new JObject
            {
                ["displayName"] = (string)xml.Attribute("DisplayName") ?? name,
                ["indexed"] = (string)xml.Attribute("Indexed") == "TRUE",
                ["enforceUniqueValues"] = (string)xml.Attribute("EnforceUniqueValues") == "TRUE"
            };
            if (type == "Integer" || type == "Number")
            {
                column["number"] = new JObject();
            }
            else if (type == "DateTime")
            {
                column["dateTime"] = new JObject();
            }
            else
            {
                // Every column that is not a number or a date becomes text with a fixed maxLength
                // of 255, so a MaxLength attribute is ignored and types such as Boolean or Choice,
                // which SharePoint creates as their own kinds, come out as text.
                column["text"] = new JObject { ["maxLength"] = 255, ["allowMultipleLines"] = type == "Note" };
            }
            list.Columns.Add(SpList.Column(name, column));
        }

        /// <summary>Items in id order, honouring a view's RowLimit and a Where of ID greater than a value.</summary>
        private static JArray LoadItems(SpList list, string viewXml)
        {
            // Apart from RowLimit and an ID Gt condition, the view's CAML, such as OrderBy or
            // other Where clauses, is ignored, whereas SharePoint applies the whole query.
            var view = string.IsNullOrEmpty(viewXml) ? new XElement("View") : XElement.Parse(viewXml);
            var limit = (int?)view.Element("RowLimit") ?? int.MaxValue;
            var after = view.Descendants("Gt").Where(gt => (string)gt.Element("FieldRef")?.Attribute("Name") == "ID").Select(gt => (int?)gt.Element("Value")).FirstOrDefault() ?? 0;
            return new JArray(list.Items.Where(i => i.Key > after).Take(limit).Select(i => new JObject { ["id"] = i.Key, ["fields"] = i.Value.DeepClone() }));
        }
    }
}
