/*
 * Defines the result codes a backup run can report, each paired with a user-facing message through
 * a System.ComponentModel Description attribute that can be read back by reflection. Only
 * STATUS_OK has an explicit value; every later member is one more than the member above it. A few
 * messages contain composite-format placeholders and need arguments before they are shown.
 */
using System;
using System.ComponentModel;

namespace RenriBex

{
	/// <summary>
	/// The numbering depends on declaration order, so inserting a member shifts every value after
	/// it. For example, STATUS_ERR_DBSERVER_NOT_FOUND is 1 and
	/// STATUS_ERR_DATABASEPATH_NOT_ON_SERVER is 2.
	/// </summary>
	public enum BackupStatus
	{
		/// <summary>
		/// Because this is 0, it is also the value of default(BackupStatus) and of an unassigned
		/// field of this type.
		/// </summary>
		[Description("Backup completed.")]
		STATUS_OK = 0,

		[Description("Backup stopped - could not determine database server.")]
		STATUS_ERR_DBSERVER_NOT_FOUND,

		[Description("Backup stopped - could not determine database name from path.")]
		STATUS_ERR_DATABASEPATH_NOT_ON_SERVER,

        [Description("Backup stopped - the backup file name already exists.")]
        STATUS_ERR_BACKUP_FILE_EXISTS,

        [Description("Cannot create backup file - not enough space on target backup device.")]
        STATUS_ERR_TARGET_INSUFFICIENT_SPACE,

        [Description("Backup stopped - the specified user does not have sufficient access rights to the target backup device.")]
        STATUS_ERR_TARGET_PERMISSION_DENIED,

		[Description("Backup stopped - the specified user does not have sufficient access rights to back up Sage 50 database files.")]
		STATUS_ERR_ZENVATO_NO_BACKUP_PERMISSION,

        [Description("Backup stopped - the specified user does not have sufficient access rights to logout users.")]
        STATUS_ERR_ZENVATO_NO_LOGOUT_PERMISSION,

		[Description("Backup stopped - invalid Sage 50 User Details.")]
		STATUS_ERR_INVALID_LOGIN,

        [Description("Backup stopped - there are one or more users currently logged into this Sage 50 company.")]
        STATUS_ERR_NO_EXCLUSIVE_ACCESS,

        /// <summary>
        /// The embedded \n splits this message across two lines wherever it is displayed.
        /// </summary>
        [Description("You cannot back up this company right now. Please make sure\nno one has this company open in Sage 50 and try again.")]
        STATUS_ERR_COMPANY_OPEN_THIS_COMPUTER,

        [Description("Unable to write backup status to details.ini file.")]
        STATUS_ERR_UPDATE_INI,

        [Description("An unknown error has occured.")]
        STATUS_ERR_GENERAL,

        /// <summary>
        /// STATUS_INFO_ members are mixed in with error codes, so only the name prefix, and not a
        /// numeric range, separates information from errors.
        /// </summary>
        [Description("Backup successful - existing backup file was overwritten.")]
        STATUS_INFO_FILE_EXISTS_OVERWRITE,

        [Description("Backup file already exists. Appending numeric suffix to create unique backup file name.")]
        STATUS_INFO_FILE_EXISTS_RENAME,

        [Description("You have unsaved data - do you want to save changes?")]
        STATUS_INFO_UNSAVED_CHANGES_STANDARD,

        [Description("All changes must be saved before a backup is performed. Do you want to save the changes and run the backup?")]
		STATUS_INFO_UNSAVED_CHANGES_RUN_BACKUP,

        [Description("All changes must be saved before scheduling a backup. Do you want to save the changes and schedule a backup?")]
        STATUS_INFO_UNSAVED_CHANGES_SCHEDULE_BACKUP,
        
        /// <summary>
        /// The {0} placeholder needs one argument when formatted.
        /// </summary>
        [Description("Unable to log backup {0} to Sage 50 Audit Trail")]
        STATUS_ERR_AUDIT_TRAIL,

        /// <summary>
        /// {0} and {1} are joined with no separator, so any spacing must come from the arguments.
        /// </summary>
        [Description("Exception occurred during backup: {0}{1}")]
		STATUS_ERR_EXCEPTION,

        [Description("No configuration file available.")]
        STATUS_ERR_BAD_CONFIG_FILE,

        [Description("This configuration file cannot be saved because you do not have write-permission to this file.")]
        STATUS_ERR_SAVE_CONFIG_PERMISSION,

        [Description("This configuration file cannot be saved.")]
        STATUS_ERR_SAVE_CONFIG_GENERAL,

        [Description("Unable to write to backup log file.")]
        STATUS_ERR_SAVE_LOG_FILE,

        /// <summary>
        /// As the last member, this has the value 24.
        /// </summary>
        [Description("An unknown error occurred compressing the database files.")]
        STATUS_ERR_ZIP_UNKNOWN
    }
}
