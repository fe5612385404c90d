// Stand-in for the SharePoint client object model (CSOM): role assignments, role definitions and principals of a web
// or list, whose changes are queued on the context and applied by the server on ExecuteQuery.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum RoleType
    {
        Administrator = 5
    }

    public class Principal
    {
        internal Principal(string loginName) { LoginName = loginName; }

        internal string LoginName { get; }

        internal int Id { get; set; }
    }

    public class User : Principal
    {
        internal User(string loginName) : base(loginName) { }
    }

    public class RoleDefinition
    {
        internal RoleDefinition(RoleType type) { Type = type; }

        internal RoleType Type { get; }
    }

    public class RoleDefinitionCollection
    {
        internal RoleDefinitionCollection() { }

        /// <summary>
        /// This builds the definition locally and queues nothing, so the role type is never
        /// checked; in CSOM the returned definition is a client object that the server resolves on
        /// ExecuteQuery.
        /// </summary>
        public RoleDefinition GetByType(RoleType roleType) => new RoleDefinition(roleType);
    }

    public class RoleDefinitionBindingCollection : IEnumerable<RoleDefinition>
    {
        private readonly List<RoleDefinition> _definitions = new List<RoleDefinition>();

        /// <summary>
        /// The context argument is ignored here, while in CSOM the binding collection is a client
        /// object created on that context.
        /// </summary>
        public RoleDefinitionBindingCollection(ClientRuntimeContext context) { }

        public void Add(RoleDefinition item) => _definitions.Add(item);

        public IEnumerator<RoleDefinition> GetEnumerator() => _definitions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RoleAssignment
    {
        private readonly ClientRuntimeContext _context;
        private readonly string _list;

        internal RoleAssignment(ClientRuntimeContext context, string list, int principalId)
        {
            _context = context;
            _list = list;
            PrincipalId = principalId;
        }

        public int PrincipalId { get; internal set; }

        public void DeleteObject() => _context.Queue(new JObject { ["op"] = "deleteRoleAssignment", ["list"] = _list, ["principalId"] = PrincipalId });
    }

    /// <summary>The role assignments of a list, or of the web when no list is named.</summary>
    public class RoleAssignmentCollection : IEnumerable<RoleAssignment>
    {
        private readonly ClientRuntimeContext _context;
        private readonly string _list;
        private List<RoleAssignment> _loaded = new List<RoleAssignment>();

        internal RoleAssignmentCollection(ClientRuntimeContext context, string list)
        {
            _context = context;
            _list = list;
        }

        public RoleAssignment GetByPrincipalId(int principalId) => new RoleAssignment(_context, _list, principalId);

        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            var assignment = new RoleAssignment(_context, _list, principal.Id);
            _context.Queue(
                new JObject { ["op"] = "addRoleAssignment", ["list"] = _list, ["login"] = principal.LoginName, ["roles"] = new JArray(roleBindings.Select(r => r.Type.ToString())) },
                id => assignment.PrincipalId = (int)id);
            return assignment;
        }

        public IEnumerator<RoleAssignment> GetEnumerator() => _loaded.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Fill(JToken principalIds) => _loaded = principalIds.Select(id => new RoleAssignment(_context, _list, (int)id)).ToList();
    }
}
