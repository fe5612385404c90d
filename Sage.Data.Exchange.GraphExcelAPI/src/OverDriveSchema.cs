namespace Sage.Data.Exchange.GraphExcelAPI
{
    public class OverDriveSchema
    {
        public const string excelExtension = ".xlsx";
        public const string verbs = "_verbs";
        public const string verb = "verb";
		public const string approvalsEmail = "approvals";		// xls tab name

		public const string verbRequestSuffix = "-verbRequest";
		public const string verbResponseSuffix = "-verbResponse";
		public const string verbPayload = "payload";
		public const string groupPrefix = "Sage - ";

		// Sage folder in OneDrive to hold all Sage artefacts (including resource Excel files, CSV logs)
		public const string sageFolder = "sageData";
		// Sage folder in OneDrive for intermediate artefacts and Front-End archival
		public const string sageArtefactsFolder = "sageArtefacts";

		// Sage folder in OneDrive to hold archived artefacts and data, e.g. old instances of resource Excel files, zipped log entries
		public const string backupFolder = "Backup";
		public const string esBackupFolder = "Copia";

		// a pseudo resource for the "check" method
		public const string checkResource = "company";

		// resource file security related string constants
		public const string securityGroupNameResourcePrefix = "SecurityGroupNameSuffix_";
		public const string roleDescriptionPrefix = "RoleDescription_";
		public const int securityGroupNameMaxLength = 128;

		//
		// resource file schema
		//
		public const string sheetContacts = "contact";
        public const string sheetCustomers = "customer";
        public const string sheetSuppliers = "supplier";
        public const string sheetNotifications = "notification";
        public const string sheetChangeRequests = "verbRequest";
        public const string sheetChangeResults = "verbResponse";
        public const string sheetSettings = "setting";

        // system columns
		public const string sysuuid = "uuid";
		public const string sysaction = "action"; // create = insert, fail if exists, update = update, fail if not exists, upsert = either
		public const string sysverb = "verb";
		public const string sysid = "id";
		public const string sysisdeleted = "isDeleted";
		public const string syspayload = "payload";
		public const string syshash = "hash";

        public const string syscreated = "created";
		public const string syslastModified = "lastModified";

		public const string sysschema = "schema";

		public const string fieldLinkType = "linkType";
		public const string fieldLinkedTo = "linkId";
		public const string extensionProperties = "extensionProperties";

        // name of text box in change request response (error row) used to return multiple messages for one error row
        public const string message = "message";

		// change request system columns - these two are added blind, they need not be in the schema
		public const string clientId = "clientId";
		public const string userId = "userId";
		public const string verbState = "state";    // response sheet field (enumerated string: done, failed, wait)
		public const string verbMessages = "messages"; // response sheet message field (can be multiline/large)

		// setting schema
		public const string settingsKey = "name";
		public const string settingsValue = "value";

	}


}
