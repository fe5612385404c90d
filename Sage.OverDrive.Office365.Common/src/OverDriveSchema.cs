/*
 * Shared string constants naming lists, sheets, folders, system fields and verb suffixes.
 * ListSchema, IndexedFields and SystemObjectSchemaFactory compare against and compose these
 * values, so changing one changes list names and schema property names that are matched,
 * case-sensitively, against data already stored.
 */
namespace Sage.OverDrive.Office365
{
    public class OverDriveSchema
    {
        public const string excelExtension = ".xlsx";
        /// <summary>
        /// ListSchema.GetLocation strips this prefix, and it names the combined verbs schema;
        /// together with the suffixes below it forms "_verbs-verbRequest" and
        /// "_verbs-verbResponse".
        /// </summary>
        public const string verbs = "_verbs";
        /// <summary>
        /// Also one of the two resources always sent with the job hub notification; it has the same
        /// value as sysverb.
        /// </summary>
        public const string verb = "verb";
        public const string approvalsEmail = "approvals";
        public const string verbRequestSuffix = "-verbRequest";
        public const string verbResponseSuffix = "-verbResponse";
        public const string verbPayload = "payload";
        public const string groupPrefix = "Sage - ";
        public const string sageFolder = "sageData";
        public const string sageArtefactsFolder = "sageArtefacts";
        public const string backupFolder = "Backup";
        public const string esBackupFolder = "Copia";
        public const string checkResource = "company";
        public const string securityGroupNameResourcePrefix = "SecurityGroupNameSuffix_";
        public const string roleDescriptionPrefix = "RoleDescription_";
        /// <summary>
        /// Declared here only; nothing in these types checks names against it.
        /// </summary>
        public const int securityGroupNameMaxLength = 128;

        public const string sheetContacts = "contact";
        public const string sheetCustomers = "customer";
        public const string sheetSuppliers = "supplier";
        public const string sheetNotifications = "notification";
        /// <summary>
        /// Names of the verb request and response schemas; unlike the suffixes above, they have no
        /// leading hyphen.
        /// </summary>
        public const string sheetChangeRequests = "verbRequest";
        public const string sheetChangeResults = "verbResponse";
        public const string sheetSettings = "setting";
        public const string sysuuid = "uuid";
        public const string sysaction = "action";
        public const string sysverb = "verb";
        /// <summary>
        /// Key of every system schema, always indexed, and the only property IndexedFields treats
        /// as unique.
        /// </summary>
        public const string sysid = "id";
        public const string sysisdeleted = "isDeleted";
        public const string syspayload = "payload";
        public const string syshash = "hash";
        public const string syscreated = "created";
        public const string syslastModified = "lastModified";
        public const string sysschema = "schema";
        /// <summary>
        /// linkType and linkId are indexed for every query.
        /// </summary>
        public const string fieldLinkType = "linkType";
        public const string fieldLinkedTo = "linkId";
        public const string extensionProperties = "extensionProperties";
        public const string message = "message";
        public const string clientId = "clientId";
        public const string userId = "userId";
        public const string verbState = "state";
        public const string verbMessages = "messages";
        /// <summary>
        /// Shares the value "name" with the setting name field that IndexedFields indexes for the
        /// setting query.
        /// </summary>
        public const string settingsKey = "name";
        public const string settingsValue = "value";
    }
}
