// Stand-in for the SharePoint client object model (CSOM): the web, its lists, fields and list items as client objects
// whose calls queue operations on their context and whose loaded values come back from ExecuteQuery.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum ListTemplateType
    {
        GenericList = 100
    }

    public enum AddFieldOptions
    {
        DefaultValue = 0
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public int TemplateType { get; set; }
    }

    public class ListItemCreationInformation
    {
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }

        public static CamlQuery CreateAllItemsQuery(int rowLimit) =>
            new CamlQuery { ViewXml = $"<View Scope=\"RecursiveAll\"><RowLimit>{rowLimit}</RowLimit></View>" };
    }

    public class Web : ILoadable
    {
        private readonly ClientRuntimeContext _context;

        internal Web(ClientRuntimeContext context)
        {
            _context = context;
            Lists = new ListCollection(context);
            RoleAssignments = new RoleAssignmentCollection(context, null);
            RoleDefinitions = new RoleDefinitionCollection();
        }

        public ListCollection Lists { get; }

        public RoleAssignmentCollection RoleAssignments { get; }

        public RoleDefinitionCollection RoleDefinitions { get; }

        public User EnsureUser(string logonName)
        {
            var user = new User(logonName);
            _context.Queue(new JObject { ["op"] = "ensureUser", ["login"] = logonName }, id => user.Id = (int)id);
            return user;
        }

        JObject ILoadable.LoadOperation() => new JObject { ["op"] = "loadWeb" };

        /// <summary>
        /// Loading the web fills in nothing here; in CSOM, loading it fills in the web's
        /// properties.
        /// </summary>
        void ILoadable.Fill(JToken result)
        {
        }
    }

    public class ListCollection : IEnumerable<List>, ILoadable
    {
        private readonly ClientRuntimeContext _context;
        private List<List> _loaded = new List<List>();

        internal ListCollection(ClientRuntimeContext context) { _context = context; }

        public List GetByTitle(string title) => new List(_context, title);

        /// <summary>
        /// Only the title and description are sent, and TemplateType is ignored; in CSOM it picks
        /// the template the new list is built from.
        /// </summary>
        public List Add(ListCreationInformation parameters)
        {
            _context.Queue(new JObject { ["op"] = "addList", ["list"] = parameters.Title, ["description"] = parameters.Description });
            return new List(_context, parameters.Title) { Description = parameters.Description };
        }

        public IEnumerator<List> GetEnumerator() => _loaded.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        JObject ILoadable.LoadOperation() => new JObject { ["op"] = "loadLists" };

        void ILoadable.Fill(JToken result) =>
            _loaded = result.Select(l => new List(_context, (string)l["title"]) { Description = (string)l["description"] }).ToList();
    }

    public class List : ILoadable
    {
        private readonly ClientRuntimeContext _context;

        internal List(ClientRuntimeContext context, string title)
        {
            _context = context;
            Title = title;
            Fields = new FieldCollection(context, title);
            RoleAssignments = new RoleAssignmentCollection(context, title);
        }

        public string Title { get; private set; }

        public string Description { get; internal set; }

        public FieldCollection Fields { get; }

        public RoleAssignmentCollection RoleAssignments { get; }

        public ListItem AddItem(ListItemCreationInformation parameters) => new ListItem(_context, Title, 0);

        public ListItem GetItemById(int id) => new ListItem(_context, Title, id);

        public ListItemCollection GetItems(CamlQuery query) => new ListItemCollection(_context, Title, query.ViewXml);

        public void DeleteObject() => _context.Queue(new JObject { ["op"] = "deleteList", ["list"] = Title });

        /// <summary>
        /// clearSubscopes is ignored and never sent; in CSOM, true clears the unique permissions of
        /// the list's child objects so they inherit from the list.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes) =>
            _context.Queue(new JObject { ["op"] = "breakInheritance", ["list"] = Title, ["copy"] = copyRoleAssignments });

        JObject ILoadable.LoadOperation() => new JObject { ["op"] = "loadList", ["list"] = Title };

        void ILoadable.Fill(JToken result)
        {
            Title = (string)result["title"];
            Description = (string)result["description"];
            Fields.Fill(result["fields"]);
            RoleAssignments.Fill(result["roleAssignments"]);
        }
    }

    public class FieldCollection : IEnumerable<Field>
    {
        private readonly ClientRuntimeContext _context;
        private readonly string _list;
        private List<Field> _loaded = new List<Field>();

        internal FieldCollection(ClientRuntimeContext context, string list)
        {
            _context = context;
            _list = list;
        }

        /// <summary>
        /// addToDefaultView and options are ignored, and the returned field's title comes at once
        /// from the schema's DisplayName attribute; in CSOM the field's properties are only
        /// available after it is loaded and the query has run.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            _context.Queue(new JObject { ["op"] = "addField", ["list"] = _list, ["schemaXml"] = schemaXml });
            return new Field((string)XElement.Parse(schemaXml).Attribute("DisplayName"));
        }

        public IEnumerator<Field> GetEnumerator() => _loaded.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Fill(JToken titles) => _loaded = titles.Select(t => new Field((string)t)).ToList();
    }

    public class Field
    {
        internal Field(string title) { Title = title; }

        public string Title { get; }
    }

    public class ListItem
    {
        private readonly ClientRuntimeContext _context;
        private readonly string _list;

        internal ListItem(ClientRuntimeContext context, string list, int id)
        {
            _context = context;
            _list = list;
            Id = id;
        }

        public int Id { get; private set; }

        public Dictionary<string, object> FieldValues { get; } = new Dictionary<string, object>();

        public object this[string fieldName]
        {
            get => FieldValues[fieldName];
            set => FieldValues[fieldName] = value;
        }

        /// <summary>Saves the values set on this item; a new item gets its id once the query has run.</summary>
        public void Update()
        {
            var fields = JObject.FromObject(FieldValues);
            if (Id == 0)
            {
                _context.Queue(new JObject { ["op"] = "addItem", ["list"] = _list, ["fields"] = fields }, id => Id = (int)id);
            }
            else
            {
                _context.Queue(new JObject { ["op"] = "updateItem", ["list"] = _list, ["itemId"] = Id, ["fields"] = fields });
            }
        }

        public void DeleteObject() => _context.Queue(new JObject { ["op"] = "deleteItem", ["list"] = _list, ["itemId"] = Id });

        internal void Fill(JObject fields)
        {
            foreach (var field in fields.Properties())
            {
                FieldValues[field.Name] = field.Value is JValue value ? value.Value : field.Value;
            }
        }
    }

    public class ListItemCollection : IEnumerable<ListItem>, ILoadable
    {
        private readonly ClientRuntimeContext _context;
        private readonly string _list;
        private readonly string _viewXml;
        private List<ListItem> _loaded = new List<ListItem>();

        internal ListItemCollection(ClientRuntimeContext context, string list, string viewXml)
        {
            _context = context;
            _list = list;
            _viewXml = viewXml;
        }

        public int Count => _loaded.Count;

        public IEnumerator<ListItem> GetEnumerator() => _loaded.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        JObject ILoadable.LoadOperation() => new JObject { ["op"] = "loadItems", ["list"] = _list, ["viewXml"] = _viewXml };

        void ILoadable.Fill(JToken result) => _loaded = result.Select(i =>
        {
            var item = new ListItem(_context, _list, (int)i["id"]);
            item.Fill((JObject)i["fields"]);
            return item;
        }).ToList();
    }
}
