/*
 * Decides which list properties are indexed or must be unique. A fixed set of system fields is
 * indexed for every query name, a few further fields are indexed only for specific query names,
 * and only the id field is unique. All comparisons are ordinal and case-sensitive string equality.
 */
namespace Sage.OverDrive.Office365
{
    public static class IndexedFields
    {
        public static bool IsPropertyIndexed(string queryName, string propertyName)
        {
            // lastModified, id, linkId and linkType are indexed whatever the query name.
            if (propertyName == OverDriveSchema.syslastModified || propertyName == OverDriveSchema.sysid || propertyName == OverDriveSchema.fieldLinkedTo || propertyName == OverDriveSchema.fieldLinkType)
            {
                return true;
            }

            return IsPropertyIndexedForSpecificQuery(queryName, propertyName);
        }

        private static bool IsPropertyIndexedForSpecificQuery(string queryName, string propertyName)
        {
            switch (queryName)
            {
                // The stacked cases share one return; each applies only if its guard holds. So
                // ("transaction", "date") and ("customer", "description") give true, while
                // ("transaction", "description") falls out of the switch and gives false, as does
                // a null query name.
                case Transaction when propertyName == TransactionDateField || propertyName == TransactionTypeField:
                case Setting when propertyName == SettingDomainField || propertyName == SettingNameField:
                case Customer when propertyName == CustomerDescriptionField:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uniqueness depends only on the property name; the query name is ignored.
        /// </summary>
        public static bool IsPropertyUniqueEnforced(string queryName, string propertyName)
        {
            if (propertyName == OverDriveSchema.sysid)
            {
                return true;
            }

            return false;
        }
        private const string Transaction = "transaction";
        private const string TransactionDateField = "date";
        private const string TransactionTypeField = "type";

        private const string Setting = "setting";
        private const string SettingDomainField = "domain";
        private const string SettingNameField = "name";

        private const string Customer = "customer";
        private const string CustomerDescriptionField = "description";
    }
}
