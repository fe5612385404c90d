/*
 * Reads and writes a group's application metadata file, and lists groups and group members,
 * through Microsoft Graph, handing every HTTP call to the injected IGraphRequest. Single objects
 * come back through DeserializeObject, and collections come through GetGroups, which follows
 * paging. A 404 arrives as a null response and becomes default or an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Model;

namespace Sage.Core.Microsoft.Graph.Client
{
    /// <summary>
    /// Group data over Graph. The application metadata is a JSON file in the group drive.
    /// </summary>
    public class GraphGroupClient : IGraphGroupClient
    {
        /// <summary>
        /// The group id fills {0}. The trailing :/content addresses the file's bytes rather than
        /// its drive item, so GET returns the stored JSON and PUT replaces it.
        /// </summary>
        private const string MetadataPath = "groups/{0}/drive/root:/sageData/_groupMetadata.txt:/content";

        private readonly IGraphRequest _request;

        public GraphGroupClient(IGraphRequest request)
        {
            _request = request;
        }

        public async Task<T> GetApplicationMetadata<T>(SecureString token, string groupId)
        {
            var response = await _request.SendRequestWithClient(GraphConfig.Url(string.Format(MetadataPath, groupId)), token, _HttpMethod.GET).ConfigureAwait(false);
            return response == null ? default : response.DeserializeObject<T>();
        }

        public async Task SetApplicationMetadata<T>(SecureString token, string groupId, T metadata)
        {
            await _request.SendRequestWithClient(GraphConfig.Url(string.Format(MetadataPath, groupId)), token, _HttpMethod.PUT, body: metadata).ConfigureAwait(false);
        }

        public Task<IEnumerable<Group>> GetSecurityGroupsByDataset(SecureString token, string datasetGlobalIdentifier)
        {
            // Literal quotes and escapes the identifier, so "a b" appears in the filter as
            // 'a%20b'.
            return GetGroups<Group>(token, "groups?$filter=securityEnabled eq true and sageGlobalIdentifier eq " + Literal(datasetGlobalIdentifier));
        }

        public Task<IEnumerable<DirectoryObject>> GetMembersByIdAsync(SecureString token, string groupId)
        {
            return GetGroups<DirectoryObject>(token, $"groups/{groupId}/members");
        }

        internal async Task<IEnumerable<T>> GetGroups<T>(SecureString token, string path)
        {
            var response = await _request.SendRequestWithClient(GraphConfig.Url(path), token, _HttpMethod.GET).ConfigureAwait(false);
            return response?.DeserializeGroup<T>(token, _request) ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// A quoted OData string literal, escaped for a query string.
        /// </summary>
        internal static string Literal(string value)
        {
            // Single quotes are doubled before URL escaping, so the doubled quote is escaped as
            // well. A null value is treated as an empty one.
            return "'" + Uri.EscapeDataString(OData.NormaliseParameter(value ?? string.Empty)) + "'";
        }
    }
}
