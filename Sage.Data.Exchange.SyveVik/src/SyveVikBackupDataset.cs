using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Represents a SyveVik Database Backup
    /// </summary>
    public class SyveVikBackupDataset: SyveVikDataset
    {
        /// <summary>
        /// The constructor for the SyveVik Backup
        /// </summary>
        /// <param name="dataSource"></param>
        public SyveVikBackupDataset(DataSource dataSource) : base(dataSource)
        {
            this.UserName = dataSource.UserName;
            this.Password = dataSource.Password;
            this.UseCompanyNameInBackup = dataSource.UseCompanyNameInBackup;
            this.BackupArchiveCompanies = dataSource.BackupArchiveCompanies;
            this.BackupAttachments = dataSource.BackupAttachments;
            this.LogoutPriorToBackup = dataSource.LogoutPriorToBackup;
        }

        /// <summary>
        /// Gets the Username
        /// </summary>
        public string UserName { get; private set; }
        /// <summary>
        /// Gets the Password
        /// </summary>
        public string Password { get; private set; }
        
        /// <summary>
        /// Gets whether or not to use the Company Name in the backup name
        /// </summary>
        public bool UseCompanyNameInBackup { get; private set; }

        /// <summary>
        /// Gets whether the archive companies should also be backed up
        /// </summary>
        public bool BackupArchiveCompanies { get; private set; }

        /// <summary>
        /// Gets whether the attachments with the company should also be backed up.
        /// </summary>
        public bool BackupAttachments { get; private set; }

        /// <summary>
        /// Gets whether the company should be logged out before backing it up
        /// </summary>
        public bool LogoutPriorToBackup { get; private set; }
    }
}
