/*
 * Decides whether approvals are on for the current dataset. It fetches the dataset's security
 * groups through the Graph group client, finds the one whose role metadata says "Approvers", and
 * treats approvals as enabled only when that group has at least one member. The answer is cached
 * in a nullable field on the first call, so later calls on the same instance make no Graph
 * requests.
 */
namespace Sage.OverDrive.Office365
{
    using System.Linq;
    using System.Threading.Tasks;
    using Sage.Core.Common;
    using Sage.Data.Exchange.Model;
    using Sage.Core.Microsoft.Graph.Model;

    public class ApprovalsStatusService : IApprovalsStatusService
    {
        private const string ApproversRole = "Approvers";
        /// <summary>
        /// Null means not yet computed; once AreApprovalsEnabled sets it to true or false, nothing
        /// in this class resets it.
        /// </summary>
        private bool? _isEnabled;

        public ApprovalsStatusService(IGraphContextProvider contextProvider, IDataset Dataset)
        {
            _contextProvider = contextProvider;
            _dataset = Dataset;
        }

        private IGraphContextProvider _contextProvider;
        private IDataset _dataset;

        /// <summary>
        /// Resolved through the context provider's service provider on every access rather than
        /// held in a field.
        /// </summary>
        public IGraphGroupClient GroupClient
        {
            get
            {
                return _contextProvider.ServiceProvider.GetService<IGraphGroupClient>();
            }
        }

        public async Task<bool> AreApprovalsEnabled()
        {
            if (_isEnabled == null)
            {
                var securityGroups = await GroupClient.GetSecurityGroupsByDataset(_contextProvider.GraphBearerToken, _dataset.GetGlobalIdentifier());
                var group = securityGroups.FirstOrDefault(g =>
                {
                    // Role metadata parsed from the group description takes precedence; the
                    // directory extension on the group is read only when the description yields no
                    // metadata.
                    var metadata = SecurityGroupMetadata.FromString(g.Description);
                    if (metadata == null)
                        metadata = SecurityGroupMetadata.FromDictionary((System.Collections.Generic.Dictionary<string, object>)g.GetExtension("extf42sh59p_overdriveRole"));
                    return metadata?.RoleIdentifier == ApproversRole;
                });
                // A dataset with no Approvers group counts as disabled, and so does an Approvers
                // group with no members.
                if (group == null)
                {
                    _isEnabled = false;
                    return _isEnabled.Value;
                }
                else
                {
                    var members = await GroupClient.GetMembersByIdAsync(_contextProvider.GraphBearerToken, group.Id);
                    _isEnabled = members.Any();
                    return _isEnabled.Value;
                }
            }
            return _isEnabled.Value;
        }

        /// <summary>
        /// Nothing is held that needs releasing, so this returns an already completed task.
        /// </summary>
        public Task DisposeAsync()
        {
            return Task.FromResult(false);
        }
    }
}
