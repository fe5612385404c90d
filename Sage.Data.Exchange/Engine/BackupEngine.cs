/*
 * Runs the backup operation for the datasets of a backup app service. For each dataset it asks the
 * app service's backup processor for a backup and uploads each produced file into the "Backup"
 * folder of the adapter's file store. It then e-mails the To and Cc recipients the app service
 * returns, when the adapter offers a notification context, and writes an information log entry.
 */
namespace Sage.Data.Exchange.Engine
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// Backup: backs datasets up, uploads the files through the connectivity adapter and notifies the recipients
    /// </summary>
    public class BackupEngine : EngineBase
    {
        /// <summary>
        /// Job type that links this operation to the scheduled tasks BackupAppService builds.
        /// </summary>
        public const string BackupJob = "Backup";

        /// <summary>
        /// The folder of the adapter's file store the backups go to
        /// </summary>
        public const string BackupBasePath = "Backup";

        public BackupEngine(DataExchangeCoreEngine coreEngine)
            : base(coreEngine)
        {
        }

        [EngineOperation(JobType = BackupJob)]
        public Task Backup(BackupAppService appService, IDataset dataset, IConnectivityAdapter connectivityAdapter)
        {
            return ForEachDataset(appService, dataset, connectivityAdapter, async (ds, adapter) =>
            {
                IBackup backup = appService.GetBackupProcessor().CreateBackup(ds);
                // A false result stops this dataset with a "BackupFailed" error before anything is
                // uploaded; on success, notificationText becomes the e-mail body.
                if (!backup.Run(new TraceProgress(), out string notificationText))
                {
                    throw new ApplicationCodeException(string.Format("The backup of '{0}' failed.", ds.Name), "BackupFailed");
                }

                IFileOperationContext files = Require(await adapter.CreateFileOperation(ds, BackupBasePath), "file operations");
                try
                {
                    foreach (string file in backup.Files)
                    {
                        // Each file keeps its own name in the target folder; its local folder is
                        // dropped.
                        await files.UploadFile(file, Path.GetFileName(file));
                    }
                }
                finally
                {
                    // Runs even when an upload throws.
                    await Contexts.Dispose(files);
                }

                var to = appService.GetToNotificationAddresses(ds);
                var cc = appService.GetCcNotificationAddresses(ds);
                // A notification context is requested only when there is at least one address; a
                // null context means no mail is sent.
                IEmailNotificationContext email = to.Any() || cc.Any() ? await adapter.CreateEmailNotificationContext(ds) : null;
                if (email != null)
                {
                    try
                    {
                        await email.SendNotification(to, cc, string.Format("Backup of {0}", ds.Name), notificationText);
                    }
                    finally
                    {
                        await Contexts.Dispose(email);
                    }
                }

                WriteLog(appService, ds, adapter, nameof(EngineType.Backup), nameof(Backup),
                    string.Format("Backed up '{0}': {1} file(s) uploaded.", ds.Name, backup.Files.Count), LogSeverity.Information, "BackupUpload");
            });
        }

        /// <summary>
        /// Writes each message to the trace output and ignores the percentage and status.
        /// </summary>
        private class TraceProgress : INotifyProgress
        {
            public void UpdateProgress(int progress, string status, string message)
            {
                Trace.WriteLine(message);
            }
        }
    }
}
