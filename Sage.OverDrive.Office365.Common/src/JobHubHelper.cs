/*
 * Sends a job hub notification listing the resource types just synced for the current Graph group,
 * adding an "applyroles" entry when the sync state allows roles to be applied. ServiceProvider
 * supplies the log writer, GraphContextProvider supplies the group id and bearer token, and the
 * caller sets ResourceTypes and optionally SyncState before calling Notify. Failures of the
 * notification call itself are logged rather than rethrown.
 */
using Sage.Core.Common.Security;
using Sage.Core.Microsoft.Azure.JobHub;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365
{
    /// <summary>
    /// Helper class for sending JobHub notifications about data synced with OverDrive365.
    /// </summary>
    public class JobHubHelper
    {
        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        public JobHubHelper(IServiceProvider serviceProvider, IGraphContextProvider graphContextProvider)
        {
            ServiceProvider = serviceProvider;
            GraphContextProvider = graphContextProvider;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public IGraphContextProvider GraphContextProvider { get; private set; }

        /// <summary>
        /// Resource types that have been synced and should be notified to OverDrive.
        /// </summary>
        public IEnumerable<string> ResourceTypes { get; set; }

        public DataSyncState SyncState { get; set; }

        /// <summary>
        /// Notify the OverDrive365 JobHub of new data synced with OverDrive365.
        /// </summary>
        public async Task Notify()
        {
            // Throws when the provider, its token or the resource list is missing, even if no hub
            // URL is configured.
            if (this.GraphContextProvider == null || this.GraphContextProvider.GraphBearerToken == null || ResourceTypes == null)
            {
                throw new InvalidOperationException();
            }

            var hubApiUrl = GraphConfig.JobHubApiUrl;
            // With no hub URL configured nothing is sent and the sync state is left untouched.
            if (string.IsNullOrEmpty(hubApiUrl))
            {
                return;
            }

            IEnumerable<string> resourceTypesToNotify = ResourceTypes;
            // Group metadata is stamped before sending, so the stamp remains even if the
            // notification later fails.
            if (SyncState != null && SyncState.CanApplyRoles())
            {
                await SyncState.MarkAsApplyRolesInProgress();
                // Copied into a new list so the caller's ResourceTypes sequence is not modified.
                var typesWithApplyRoles = new List<string>(resourceTypesToNotify);
                typesWithApplyRoles.Add("applyroles");
                resourceTypesToNotify = typesWithApplyRoles;
            }

            // An empty list with no role entry sends nothing.
            if (!resourceTypesToNotify.Any())
            {
                return;
            }

            // Refreshes the token before it is read; an exception here, like one from marking
            // roles, is not caught below.
            await this.GraphContextProvider.Reauthenticate();

            try
            {
                // The job hub API takes a plain string, so the secure token is converted here.
                var graphBearerTokenUnsecured = SecureStringHelper.convertToUnSecureString(this.GraphContextProvider.GraphBearerToken);
                var hubApi = new JobHubApi(GraphConfig.ClientId, graphBearerTokenUnsecured, hubApiUrl);

                await hubApi.Notify(GraphContextProvider.GroupId, resourceTypesToNotify.ToArray());

                Trace.WriteLine(string.Format("Notified JobHub with resources {0}", FormatList(resourceTypesToNotify)));
            }
            catch (AggregateException ex)
            {
                // Each inner exception gets its own log entry.
                foreach (var exInnerEx in ex.InnerExceptions)
                {
                    LogException(exInnerEx);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        private void LogException(Exception ex)
        {
            var logWriter = ServiceProvider.GetService<ILogWriter>();
            // The message lists ResourceTypes, without any added "applyroles" entry.
            var logEntry = new LogEntry
            {
                ApplicationCode = "NotifyFailed",
                Message = string.Format(Resources.ErrorNotifyingJobHub, GraphContextProvider.GroupId, FormatList(ResourceTypes), ex.Message),
                Severity = LogSeverity.Error
            };

            logWriter.Write(logEntry);
        }

        /// <summary>
        /// Joins items with ", ": ["invoice", "customer"] gives "invoice, customer"; an empty list
        /// gives an empty string.
        /// </summary>
        private static string FormatList(IEnumerable<object> list)
        {
            var sb = new StringBuilder();

            foreach (var item in list)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.AppendFormat("{0}", item);
            }

            return sb.ToString();
        }
    }
}
