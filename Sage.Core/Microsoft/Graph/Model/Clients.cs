using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Data.Exchange.GraphExcelAPI.Model;

namespace Sage.Core.Microsoft.Graph.Model
{
    /// <summary>
    /// Group data kept by the application: its metadata file, the dataset's security groups and their members.
    /// </summary>
    public interface IGraphGroupClient
    {
        /// <summary>
        /// Reads the application metadata of a group; default (null) when the group has none.
        /// </summary>
        Task<T> GetApplicationMetadata<T>(SecureString token, string groupId);

        Task SetApplicationMetadata<T>(SecureString token, string groupId, T metadata);

        Task<IEnumerable<Group>> GetSecurityGroupsByDataset(SecureString token, string datasetGlobalIdentifier);

        Task<IEnumerable<DirectoryObject>> GetMembersByIdAsync(SecureString token, string groupId);
    }

    /// <summary>
    /// SharePoint sites.
    /// </summary>
    public interface ISiteClient
    {
        /// <summary>
        /// The tenant's SharePoint host name, without scheme.
        /// </summary>
        Task<string> GetRootHostName(SecureString token);

        /// <summary>
        /// The name of a group's site; null while the group (or its site) cannot be found.
        /// </summary>
        Task<string> GetSiteName(SecureString token, string groupId);
    }

    /// <summary>
    /// The dataset's Microsoft 365 group, and mail sent as the signed-in user.
    /// </summary>
    public interface IGraphExcelClient
    {
        /// <summary>
        /// Returns the id of the dataset's group, creating it (with its metadata) when there is none.
        /// Throws <see cref="GroupLinkedToOtherMachineException"/> when the group is linked to another install.
        /// </summary>
        Task<string> GetOrInitializeGroupAsync<T>(SecureString token, string displayName, string globalIdentifier, string installId, T metadata);

        /// <summary>
        /// Links the dataset's group to an install; returns the group id, null when there is no group.
        /// </summary>
        Task<string> LinkGroupToInstallAsync(SecureString token, string globalIdentifier, string installId);

        /// <summary>
        /// Moves the dataset's group to a new global identifier; returns the group id, null when there is no group.
        /// </summary>
        Task<string> UpdateGroupGlobalIdentifierAsync(SecureString token, string globalIdentifier, string newGlobalIdentifier);

        /// <summary>
        /// Sends a plain-text mail as the user.
        /// </summary>
        Task SendMailAsync(SecureString token, string subject, string content, IEnumerable<string> toRecipients, IEnumerable<string> ccRecipients);
    }

    public interface IOneDriveClientFactory
    {
        IOneDriveClient Create(string baseUri, string version, SecureString token);
    }
}
