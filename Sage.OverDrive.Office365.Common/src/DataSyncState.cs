/*
 * Tracks, per dataset and flow, which schema and security-category pairs are protected, keeping
 * the list in the object store and checking it against group metadata read and written through the
 * Graph group client. Initialise must be awaited before any member that reads the local list,
 * because that list is only assigned there. On start-up, a saved list is discarded when the group
 * metadata has no role-apply start time, and an initialising push then demands a reset. Marking
 * roles as in progress writes that start time back to the group metadata.
 */
using Sage.Core.Microsoft.Graph;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365
{
    public class DataSyncState
    {
        /// <summary>
        /// Loaded state for this dataset and flow; null until Initialise completes.
        /// </summary>
        private DataSyncStateLocal _local;
        private const double AwaitExistingThresholdMinutes = 10.0;

        private readonly ISyncStateContext _context;
        private readonly string _flow;

        public DataSyncState(ISyncStateContext owner, string flow)
        {
            this._context = owner;
            this._flow = flow;
        }

        public bool CanUploadContents(ObjectSchema schema, string resourceType)
        {
            // Settings schemas, matched case-insensitively, skip the protected check entirely.
            if (string.Equals(schema.Name, "setting", StringComparison.InvariantCultureIgnoreCase))
            {
                //always sync settings
                return true;
            }
            // Allowed unless the key built from schema name and security category has been added
            // before.
            return !_local.ProtectedResources.Contains(GetProtectedResourceKey(schema));
        }

        public void AddProtectedResource(ObjectSchema schema, string resourceType)
        {
            // With roles disabled for the dataset nothing is recorded, so CanApplyRoles stays
            // false.
            if (!_context.DataContext.Dataset.IsRoleEnabled())
            {
                return;
            }
            // Duplicates may be appended here; Set removes them before storing.
            _local.ProtectedResources.Add(GetProtectedResourceKey(schema));
            Save();
        }

        public bool CanApplyRoles()
        {
            // True only when at least one key is recorded and roles are enabled.
            return HasProtectedResources() && _context.DataContext.Dataset.IsRoleEnabled();
        }

        public void Save()
        {
            // An empty list is never written, so saving empty state leaves whatever the store
            // already holds for this key.
            if (HasProtectedResources())
            {
                _local.Set(this._context.ObjectStore, this._context.DataContext, this._flow);
            }
        }

        public async Task Initialise(IServiceProvider serviceProvider, bool isResetting = false)
        {
            _local = await Initialise(isResetting);
        }

        public async Task MarkAsApplyRolesInProgress()
        {
            // Throws InvalidOperationException when the group has no readable metadata, since the
            // start time would have nowhere to go.
            var metadata = await GetMetadata(_context.GraphGroupClient, _context.BearerToken, _context.GroupId);
            if (metadata == null)
            {
                throw new InvalidOperationException();
            }

            // A non-null start time is what lets Initialise keep the saved list on a later run.
            metadata.RoleApplyStartedUtc = DateTime.UtcNow;
            await SetMetadata(_context.GraphGroupClient, _context.BearerToken, _context.GroupId, metadata);
        }

        public void Reset()
        {
            // Clears both the stored entry and the in-memory list, so later checks allow every
            // upload.
            DataSyncStateLocal.Reset(this._context.ObjectStore, this._context.DataContext, this._flow);
            _local.ProtectedResources.Clear();
        }

        private async Task<DataSyncStateLocal> Initialise(bool isResetting)
        {
            // When nothing is stored, the fallback at the end supplies a new empty instance.
            if (DataSyncStateLocal.TryGet(this._context.ObjectStore, this._context.DataContext, this._flow, out var state))
            {
                var metadata = await GetMetadata(_context.GraphGroupClient, _context.BearerToken, _context.GroupId);
                // Null metadata keeps the saved list; only metadata with no start time clears it.
                if (metadata != null && metadata.RoleApplyStartedUtc == null)
                {
                    // we've had no contribution since we last applied roles, clear out state as we won't have seen new records since the state was last applied
                    DataSyncStateLocal.Reset(this._context.ObjectStore, this._context.DataContext, this._flow);
                    state.ProtectedResources.Clear();
                    // Cleared state during an initialising push that is not itself a reset is
                    // reported as RequiresResetException.
                    if (!isResetting && (this._context.DataContext.PushMode == DataSyncPushMode.InitialisingPush))
                    {
                        throw new RequiresResetException();
                    }
                }
            }
            return state ?? new DataSyncStateLocal();
        }

        static async Task<SageApplicationMetadata> GetMetadata(IGraphGroupClient graphGroupClient, System.Security.SecureString BearerToken, string GroupId)
        {
            return await graphGroupClient.GetApplicationMetadata<SageApplicationMetadata>(BearerToken, GroupId);
        }

        static async Task SetMetadata(IGraphGroupClient graphGroupClient, System.Security.SecureString BearerToken, string GroupId, SageApplicationMetadata metadata)
        {
            await graphGroupClient.SetApplicationMetadata(BearerToken, GroupId, metadata);
        }

        private bool HasProtectedResources()
        {
            return _local.ProtectedResources.Count > 0;
        }

        /// <summary>
        /// Schema "invoice" with a category named "Finance" gives "invoice.Finance"; a null
        /// category uses SecurityCategory.Default.
        /// </summary>
        private string GetProtectedResourceKey(ObjectSchema schema)
        {
            var securityCategory = schema.SecurityCategory ?? SecurityCategory.Default;
            return String.Format("{0}.{1}", schema.Name, securityCategory.Name);
        }
    }

    /// <summary>
    /// Serialisable list of protected keys, stored under the dataset identifier with a key per
    /// adapter, dataset and flow.
    /// </summary>
    internal class DataSyncStateLocal
    {
        public DataSyncStateLocal()
        {
            ProtectedResources = new List<string>();
        }
        public List<string> ProtectedResources { get; private set; }

        public static bool TryGet(IObjectStore objectStore, Sage.Data.Exchange.DataContext context, string flow, out DataSyncStateLocal value)
        {
            return objectStore.TryGetValue(context.Dataset.Identifier, GetKey(context, flow), out value);
        }

        public static void Reset(IObjectStore objectStore, Sage.Data.Exchange.DataContext context, string flow)
        {
            // Overwrites the entry with null instead of removing it.
            objectStore.SetValue<DataSyncStateLocal>(context.Dataset.Identifier, GetKey(context, flow), null);
        }

        public void Set(IObjectStore objectStore, Sage.Data.Exchange.DataContext context, string flow)
        {
            // Duplicates are removed before storing, so repeated additions persist one entry per
            // key.
            this.ProtectedResources = this.ProtectedResources.Distinct().ToList();
            objectStore.SetValue<DataSyncStateLocal>(context.Dataset.Identifier, GetKey(context, flow), this);
        }

        static string GetKey(Sage.Data.Exchange.DataContext context, string flow)
        {
            // Adapter "A1", dataset "D1" and flow "push" give "A1#D1#datasyncpush"; the flow is
            // appended with no separator.
            return String.Format("{0}#{1}#datasync{2}",
                context.ConnectivityAdapter.Id,
                context.Dataset.Identifier,
                flow);
        }
    }
}
