/*
 * Finds or creates the dataset's Microsoft 365 group through Microsoft Graph and sends mail as the
 * user. A group is found with a $filter on sageGlobalIdentifier, and the first Unified group
 * returned is used. Creating a group posts a new mail-enabled Unified group, then stores its
 * metadata through GraphGroupClient. Linking a group to an install and changing its global
 * identifier both look the group up first and PATCH one property; they return null when no group
 * matches. Every address is built by Url, which uses the beta version when requested and the
 * configured version otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Model;

namespace Sage.Core.Microsoft.Graph.Client
{
    /// <summary>
    /// The dataset's Microsoft 365 group, found by its sageGlobalIdentifier property, and mail sent as the user.
    /// </summary>
    public class GraphExcelClient : IGraphExcelClient
    {
        private const string UnifiedGroupType = "Unified";

        private readonly IGraphRequest _request;
        private readonly string _version;
        private readonly string _user;

        /// <param name="request">the request sender</param>
        /// <param name="useBetaApi">whether to call the Graph beta endpoint instead of the configured version</param>
        /// <param name="user">the user path segment, e.g. "me"</param>
        public GraphExcelClient(IGraphRequest request, bool useBetaApi, string user)
        {
            _request = request;
            // Null means Url reads GraphConfig.GraphApiVersion on each call, so later changes to
            // that setting are picked up.
            _version = useBetaApi ? "beta" : null;
            _user = user;
        }

        public async Task<string> GetOrInitializeGroupAsync<T>(SecureString token, string displayName, string globalIdentifier, string installId, T metadata)
        {
            var group = await FindGroupAsync(token, globalIdentifier).ConfigureAwait(false);
            if (group != null)
            {
                // A group tied to a different install id is refused. If either id is empty, the
                // group is accepted.
                if (!string.IsNullOrEmpty(group.SageInstallId) && !string.IsNullOrEmpty(installId) && group.SageInstallId != installId)
                {
                    throw new GroupLinkedToOtherMachineException(group.Id);
                }
                return group.Id;
            }

            // The mail nickname keeps at most 64 letters and digits; for example, "Acme & Sons"
            // gives AcmeSons. A name with no letters or digits gives "sage".
            var nickname = new string(displayName.Where(char.IsLetterOrDigit).Take(64).ToArray());
            var newGroup = new Group
            {
                DisplayName = displayName,
                MailNickname = nickname.Length > 0 ? nickname : "sage",
                GroupTypes = new[] { UnifiedGroupType },
                MailEnabled = true,
                SecurityEnabled = false,
                SageGlobalIdentifier = globalIdentifier,
                SageInstallId = installId
            };
            var response = await _request.SendRequestWithClient(Url("groups"), token, _HttpMethod.POST, body: newGroup).ConfigureAwait(false);
            // The group exists once the POST succeeds; its metadata is written by a separate,
            // second request.
            var groupId = response.DeserializeObject<Group>().Id;

            await new GraphGroupClient(_request).SetApplicationMetadata(token, groupId, metadata).ConfigureAwait(false);
            return groupId;
        }

        public Task<string> LinkGroupToInstallAsync(SecureString token, string globalIdentifier, string installId)
        {
            return PatchGroupAsync(token, globalIdentifier, "sageInstallId", installId);
        }

        public Task<string> UpdateGroupGlobalIdentifierAsync(SecureString token, string globalIdentifier, string newGlobalIdentifier)
        {
            return PatchGroupAsync(token, globalIdentifier, "sageGlobalIdentifier", newGlobalIdentifier);
        }

        public async Task SendMailAsync(SecureString token, string subject, string content, IEnumerable<string> toRecipients, IEnumerable<string> ccRecipients)
        {
            // Setting saveToSentItems to false keeps the message out of the user's Sent Items.
            var mail = new JObject
            {
                ["message"] = new JObject
                {
                    ["subject"] = subject,
                    ["body"] = new JObject { ["contentType"] = "Text", ["content"] = content },
                    ["toRecipients"] = Recipients(toRecipients),
                    ["ccRecipients"] = Recipients(ccRecipients)
                },
                ["saveToSentItems"] = false
            };
            await _request.SendRequestWithClient(Url($"{_user}/sendMail"), token, _HttpMethod.POST, body: mail).ConfigureAwait(false);
        }

        private static JArray Recipients(IEnumerable<string> addresses)
        {
            // A null address list becomes an empty array, so either recipient list may be null.
            return new JArray((addresses ?? Enumerable.Empty<string>())
                .Select(address => new JObject { ["emailAddress"] = new JObject { ["address"] = address } }));
        }

        private async Task<string> PatchGroupAsync(SecureString token, string globalIdentifier, string property, string value)
        {
            var group = await FindGroupAsync(token, globalIdentifier).ConfigureAwait(false);
            if (group == null)
            {
                // When no group matches, nothing is patched and null is returned.
                return null;
            }

            await _request.SendRequestWithClient(Url($"groups/{group.Id}"), token, _HttpMethod.PATCH, body: new JObject { [property] = value }).ConfigureAwait(false);
            return group.Id;
        }

        private async Task<Group> FindGroupAsync(SecureString token, string globalIdentifier)
        {
            // The identifier goes through GraphGroupClient.Literal before being placed in the
            // filter. A null response is treated as no groups.
            var response = await _request.SendRequestWithClient(Url("groups?$filter=sageGlobalIdentifier eq " + GraphGroupClient.Literal(globalIdentifier)), token, _HttpMethod.GET).ConfigureAwait(false);
            var groups = response?.DeserializeGroup<Group>(token, _request) ?? Enumerable.Empty<Group>();
            // Only Unified groups count and groups with no GroupTypes are skipped. If several
            // groups match, the first one returned is used.
            return groups.FirstOrDefault(g => g.GroupTypes != null && g.GroupTypes.Contains(UnifiedGroupType));
        }

        private string Url(string path)
        {
            // The root, version and path are joined with slashes; for example, the path groups
            // gives root/beta/groups when beta was requested.
            return $"{GraphConfig.GraphApiUri}/{_version ?? GraphConfig.GraphApiVersion}/{path}";
        }
    }
}
