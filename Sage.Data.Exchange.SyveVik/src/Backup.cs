/*
 * Backs up one company by writing a backup config into a fresh temp folder and running
 * RenriBex.exe on it, blocking until the process exits. The exit code is read as a backup status.
 * On success each file the tool left in the folder, other than the config and its log, goes into
 * FilesList, renamed first if its name has URL-unsafe characters. Any other status throws with the
 * status name. When users were to be logged out before the backup, an info entry saying so is
 * written to the engine log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik.Properties;
using Sage.Zenvato.API;
using RenriBex;

namespace Sage.Data.Exchange.SyveVik
{
    internal class Backup : Sage.Data.Exchange.Model.Backup
    {
        private SyveVikBackupDataset Dataset { get; set; }

        public Backup(IDataset dataset)
        {
            // The as-cast gives null for any dataset that is not a backup dataset.
            Dataset = dataset as SyveVikBackupDataset;
        }
        protected override bool OnRun(INotifyProgress progress, out string NotificationText)
        {
            NotificationText = string.Empty;

            DateTime dtNow = DateTime.Now;

            // GetTempFileName creates an empty file with a unique name; deleting it and making a
            // directory of that name gives a new, empty folder.
            string tempFolder = Path.GetTempFileName();
            File.Delete(tempFolder);
            Directory.CreateDirectory(tempFolder);

            string safeFileName = CommonHelper.ReplaceUnsafeURLCharacters(Dataset.Name);
            // The name is the safe dataset name, a dash, the date as year-month-day, a space and
            // the time as HHmmss, then .ptc; this exact name is used below to leave the config out
            // of the results.
            string fileName = string.Format("{0}-{1}.ptc", safeFileName, dtNow.ToString("yyyy-MM-dd HHmmss"));
            string configPath = Path.Combine(tempFolder, fileName);

            BackupConfig backupConfig = new BackupConfig();

            backupConfig.BackupExistMode = BackupExistModeEnum.Overwrite;
            backupConfig.BackupPath = tempFolder;
            backupConfig.CompanyGuid = CommonHelper.GetCompanyGuidFromIdentifier(Dataset.Identifier);
            backupConfig.CompanyName = CommonHelper.ReplaceUnsafeURLCharacters(Dataset.Name);
            backupConfig.CompanyPath = Dataset.Description;
            backupConfig.DBN = Dataset.DatabaseName;
            backupConfig.DBNServer = Dataset.DatabaseServer;
            backupConfig.IncludeArchives = Dataset.BackupArchiveCompanies;
            backupConfig.IncludeAttachments = Dataset.BackupAttachments;
            backupConfig.IncludeCompanyName = Dataset.UseCompanyNameInBackup;
            backupConfig.LogoutBeforeBackup = Dataset.LogoutPriorToBackup;
            backupConfig.Password = Dataset.Password;
            backupConfig.PasswordConfirm = Dataset.Password;
            // Backups get the .ptb suffix, so they differ from the .ptc config in the same folder.
            backupConfig.Suffix = ".ptb";
            backupConfig.UserId = Dataset.UserName;

            backupConfig.Save(configPath);

            // The executable's folder is read by reflection from the static ProgramPath property
            // of a resolver configuration type in the API assembly; the config path goes in the
            // /Backup argument.
            ProcessStartInfo psi = new ProcessStartInfo(
                Path.Combine((string)Assembly.GetAssembly(typeof(Sage.Zenvato.API.Resolver.AssemblyInitializer))
                    .GetType("Sage.Zenvato.API.Resolver.ZenvatoConfiguration")
                    .GetProperty("ProgramPath")
                    .GetValue(null), "RenriBex.exe"),
                String.Format("/Backup={0}", configPath))
            {
                // No console window; UseShellExecute must be false for CreateNoWindow to take
                // effect.
                CreateNoWindow = true,
                UseShellExecute = false
            };

            Process process = Process.Start(psi);
            // Progress is reported once, after the start and before the wait.
            progress?.UpdateProgress(2, null, string.Format(Resources.BackingUpDataSet, Dataset.Name));
            process.WaitForExit();
            // The exit code is cast straight to BackupStatus; only STATUS_OK counts as success.
            BackupStatus backupStatus = (BackupStatus)process.ExitCode;
            process.Dispose();
            if (backupStatus == BackupStatus.STATUS_OK)
            {
                foreach (string path in Directory.EnumerateFiles(tempFolder))
                {
                    string name = Path.GetFileName(path);
                    if (name != fileName)
                    {
                        // The tool's log shares the config's base name with a .log extension and
                        // is skipped.
                        if (Path.GetFileNameWithoutExtension(name) == Path.GetFileNameWithoutExtension(fileName) && Path.GetExtension(name) == ".log")
                        {
                            continue;
                        }
                        // Files with URL-unsafe characters are renamed in place and added under
                        // the new path.
                        string newName = CommonHelper.ReplaceUnsafeURLCharacters(name);
                        if (!newName.Equals(name))
                        {
                            string newPath = path.Replace(name, newName);
                            File.Move(path, newPath);
                            FilesList.Add(newPath);
                        }
                        else
                        {
                            // path is already absolute, so Combine returns it unchanged.
                            FilesList.Add(Path.Combine(tempFolder, path));
                        }
                        
                    }
                }
                // create LogEntry to log info users may have been logged out
                if (backupConfig.LogoutBeforeBackup)
                {
                    // The entry names the sanitised company name, the same one given to the backup
                    // config.
                    LogEntry log = new LogEntry
                    {
                        AppAdapter = "SyveVik",
                        Dataset = backupConfig.CompanyName,
                        EngineType = "Backup",
                        Message = "If users were logged into the company at the time when a backup operation was scheduled, they were logged out of the company",
                        Severity = LogSeverity.Info,
                        ApplicationCode = "BackupUpload",
                    };

                    // A new writer on a new SQLite storage instance, used for this one entry.
                    var writer = new Sage.Data.Exchange.Engine.DbLogWriter(null,
                        SQLiteStorage.GetNewInstance(null));
                    writer.Write(log);
                }
            }
            else
            {
                // The temp folder and its config stay on disk, and no files are added.
                throw new ApplicationException(String.Format(Resources.BackupFailedWithStatus, backupStatus.ToString()));
            }
            // The method returns only true; failure leaves by the exception above.
            return true;
        }
    }
}
