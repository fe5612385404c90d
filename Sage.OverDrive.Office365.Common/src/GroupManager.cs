/*
 * Resolves, and creates when needed, the Graph group that backs a dataset, then runs a
 * data-version upgrade on that group once per process. GetInitializedGroupId caches the group id
 * per instance by the dataset's local id, while the set of upgraded groups is static and shared by
 * every instance. The upgrade runs against a service provider that overlays a OneDrive client
 * bound to the caller's bearer token and a new group client on the injected services, falling back
 * to the injected ones for any other type.
 */
using Sage.Core.Common;
using Sage.Core.Microsoft.Graph;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365.Versioning;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365
{
    public class GroupManager : IGroupManager
    {
        private readonly IServiceProvider _services;
        private readonly IGraphExcelClient _excelClient;
        /// <summary>
        /// Static, so shared by all instances; a group id is added only after its upgrade
        /// completes.
        /// </summary>
        private static HashSet<string> _processedGroups = new HashSet<string>();

        /// <summary>
        /// Per-instance cache from dataset local id to group id.
        /// </summary>
        private Dictionary<string, string> _groupMappings = new Dictionary<string, string>();

        public GroupManager(IServiceProvider services, IGraphExcelClient excelClient)
        {
            _services = services;
            _excelClient = excelClient;
        }

        public async Task<string> GetInitializedGroupId(SecureString bearerToken, IDataset dataset)
        {
            if (dataset == null || dataset.Name == null)
            {
                throw new ArgumentNullException("dataset");
            }
            var name = "Sage - " + dataset.Name;
            // A dataset with no Identifier uses the built display name as cache key, and also as
            // global id when no global identifier exists.
            var localId = dataset.Identifier ?? name;
            var globalIdentifier = dataset.GetGlobalIdentifier() ?? dataset.Identifier ?? name;
            var installId = dataset.GetInstallId();

            // A cached id skips every remote call, including the version check.
            if (_groupMappings.ContainsKey(localId))
            {
                return _groupMappings[localId];
            }

            try
            {
                // Carries the current software data version and the dataset's role flag into the
                // lookup-or-create call.
                var metadata = new SageApplicationMetadata(DataVersions.CurrentSoftwareDataVersion)
                {
                    IsRolesEnabled = dataset.IsRoleEnabled()
                };
                var groupId = await _excelClient.GetOrInitializeGroupAsync<SageApplicationMetadata>(bearerToken, name, globalIdentifier, installId, metadata);


                await ProcessGroupForOverDrive(bearerToken, dataset, groupId);
                // Cached only after the upgrade step completes, so a failure there makes the next
                // call repeat the whole sequence.
                _groupMappings.Add(localId, groupId);

                return groupId;
            }
            catch (GroupLinkedToOtherMachineException)
            {
                // Linking to another machine surfaces as SyncFromOtherMachineException; other
                // failures propagate unchanged.
                throw new SyncFromOtherMachineException();
            }
        }

        private async Task ProcessGroupForOverDrive(SecureString bearerToken, IDataset dataset, string groupId)
        {
            if (_processedGroups.Contains(groupId))
            {
                return;
            }

            var groupServices = GetUpgradeServices(bearerToken, groupId);
            var versionManager = new DataVersionManager(groupServices);
            
            await versionManager.UpgradeDataVersionIfRequired(bearerToken, dataset, groupId);

            // Recorded after the upgrade, so an upgrade that throws is attempted again on the next
            // call.
            _processedGroups.Add(groupId);
        }

        private IServiceProvider GetUpgradeServices(SecureString bearerToken, string groupId)
        {
            var groupServices = new UpgradeServices(_services);

            // Registered under the interface type, which is the exact key GetService looks up.
            groupServices.AddService<Sage.Data.Exchange.GraphExcelAPI.Model.IOneDriveClient>(
                new OneDriveClient(new GraphRequest(), GraphConfig.GraphApiUri, GraphConfig.GraphApiVersion, bearerToken)
            );
            
            groupServices.AddService<IGraphGroupClient>(
                new GraphGroupClient(new GraphRequest())
            );

            return groupServices;
        }


        private class UpgradeServices : IServiceProvider
        {
            private IServiceProvider _otherServices;
            private Dictionary<Type, object> _services = new Dictionary<Type, object>();

            public UpgradeServices(IServiceProvider otherServices)
            {
                _otherServices = otherServices;
            }

            /// <summary>
            /// Lookup is by the exact type argument, not by assignability; a registered entry takes
            /// precedence over the wrapped provider.
            /// </summary>
            public TService GetService<TService>() where TService : class
            {
                if (_services.TryGetValue(typeof(TService), out var matchingService))
                {
                    return matchingService as TService;
                }
                return _otherServices.GetService<TService>();
            }

            public void AddService<TService>(TService service)
            {
                // A second registration for the same type replaces the first.
                _services[typeof(TService)] = service;
            }
        }

    }
}
