// Stands in for the accounting program's backup utility: "RenriBex.exe /Backup=<config file>" archives the company
// folder (with its Attachments and Archives folders when the config says so) into one backup file in the backup
// folder, notes the outcome in <config file>.log and exits with a BackupStatus code.
using System;
using System.IO;
using System.IO.Compression;

namespace RenriBex
{
    internal static class Program
    {
        private const string BackupSwitch = "/Backup=";
        private const string Suffix = ".ptb";

        private static int Main(string[] args)
        {
            // the caller does not quote the path: it is the rest of the command line
            string commandLine = string.Join(" ", args);
            int at = commandLine.IndexOf(BackupSwitch, StringComparison.OrdinalIgnoreCase);
            string configFile = at < 0 ? null : commandLine.Substring(at + BackupSwitch.Length);
            BackupConfig config = new BackupConfig();
            BackupStatus status = Load(config, configFile) ? Run(config) : BackupStatus.STATUS_ERR_BAD_CONFIG_FILE;
            if (configFile != null)
            {
                try
                {
                    File.AppendAllText(Path.ChangeExtension(configFile, ".log"), string.Format("{0:s} {1} {2}{3}", DateTime.Now, config.CompanyName, status, Environment.NewLine));
                }
                catch (Exception)
                {
                    status = status == BackupStatus.STATUS_OK ? BackupStatus.STATUS_ERR_SAVE_LOG_FILE : status;
                }
            }
            return (int)status;
        }

        private static bool Load(BackupConfig config, string configFile)
        {
            try
            {
                return configFile != null && File.Exists(configFile) && config.LoadFile(configFile);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the backup file, over one of the same name (the caller asks to overwrite); the config's paths end with a backslash.
        /// </summary>
        private static BackupStatus Run(BackupConfig config)
        {
            string companyPath = config.CompanyPath.TrimEnd('\\');
            if (!Directory.Exists(companyPath))
            {
                return BackupStatus.STATUS_ERR_DATABASEPATH_NOT_ON_SERVER;
            }

            string name = config.IncludeCompanyName ? config.CompanyName : new DirectoryInfo(companyPath).Name;
            string backupFile = Path.Combine(config.BackupPath.TrimEnd('\\'), string.Format("{0} {1:yyyy-MM-dd}{2}", name, DateTime.Now, Suffix));

            FileStream target;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                target = new FileStream(backupFile, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return BackupStatus.STATUS_ERR_TARGET_PERMISSION_DENIED;
            }

            try
            {
                using (ZipArchive zip = new ZipArchive(target, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.EnumerateFiles(companyPath, "*", SearchOption.AllDirectories))
                    {
                        string entry = file.Substring(companyPath.Length + 1).Replace('\\', '/');
                        if ((entry.StartsWith("Attachments/") && !config.IncludeAttachments) || (entry.StartsWith("Archives/") && !config.IncludeArchives))
                        {
                            continue;
                        }
                        zip.CreateEntryFromFile(file, entry);
                    }
                }
                return BackupStatus.STATUS_OK;
            }
            catch (Exception)
            {
                File.Delete(backupFile);
                return BackupStatus.STATUS_ERR_ZIP_UNKNOWN;
            }
        }
    }
}
