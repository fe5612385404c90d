/*
 * Pairs each contact field name with the longest length that field may hold, and hands that table
 * to the shared validation routine, which checks a named property's value against it. The lengths
 * are public so other code can reuse them, and one more constant adds up the five name parts.
 */
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    public static class ContactValidation
    {
        public static readonly string PROP_NAME_ADDR_1 = "address.street1";
        public static readonly int LENGTH_ADDR_LINE_1 = 30;

        public static readonly string PROP_NAME_ADDR_2 = "address.street2";
        public static readonly int LENGTH_ADDR_LINE_2 = 30;

        public static readonly string PROP_NAME_CITY = "address.city";
        public static readonly int LENGTH_ADDR_CITY = 20;

        public static readonly string PROP_NAME_STATE = "address.region";
        public static readonly int LENGTH_STATE = 2;

        public static readonly string PROP_NAME_ZIP = "address.postCode";
        public static readonly int LENGTH_ZIP = 12;

        public static readonly string PROP_NAME_COUNTRY = "address.country";
        public static readonly int LENGTH_COUNTRY = 15;

        public static readonly string PROP_NAME_PREFIX = "Prefix";
        public static readonly int LENGTH_NAME_PREFIX = 4;

        public static readonly string PROP_NAME_FIRST = "FirstName";
        public static readonly int LENGTH_NAME_FIRST = 15;

        public static readonly string PROP_NAME_MIDDLE_INITIAL = "MiddleInitial";
        public static readonly int LENGTH_NAME_MIDDLE_INITIAL = 1;

        public static readonly string PROP_NAME_LAST = "LastName";
        public static readonly int LENGTH_NAME_LAST = 15;

        public static readonly string PROP_NAME_SUFFIX = "Suffix";
        public static readonly int LENGTH_NAME_SUFFIX = 4;

        public static readonly string PROP_NAME_PHONE_1 = "telephone";
        public static readonly int LENGTH_PHONE_1 = 20;

        public static readonly string PROP_NAME_PHONE_2 = "otherTelephone";
        public static readonly int LENGTH_PHONE_2 = 20;

        public static readonly string PROP_NAME_EMAIL = "Email";
        public static readonly int LENGTH_EMAIL = 64;

        public static readonly string PROP_NAME_TITLE = "jobRole";
        public static readonly int LENGTH_TITLE = 30;

        /// <summary>
        /// Adds the name part lengths: 15 + 1 + 15 + 4 + 4 = 39. Static readonly fields initialize
        /// in the order they are written, so the five fields it reads must stay declared above it,
        /// or it would add zeros.
        /// </summary>
        public static readonly int LENGTH_NAME_MAX = LENGTH_NAME_FIRST + LENGTH_NAME_MIDDLE_INITIAL + LENGTH_NAME_LAST + LENGTH_NAME_PREFIX + LENGTH_NAME_SUFFIX;

        public static readonly int VENDOR_MAX_CONTACTS = 21;

        /// <summary>
        /// Keys compare case-sensitively, so "Email" and "email" would be separate entries, and a
        /// repeated key here would throw while the class initializes. Like the sum above, this
        /// table must stay below the fields it reads.
        /// </summary>
        private static Dictionary<string, int> MaxContactLengths = new Dictionary<string, int>
        {
            { PROP_NAME_ADDR_1, LENGTH_ADDR_LINE_1 },
            { PROP_NAME_ADDR_2, LENGTH_ADDR_LINE_2 },
            { PROP_NAME_CITY, LENGTH_ADDR_CITY },
            { PROP_NAME_STATE, LENGTH_STATE },
            { PROP_NAME_ZIP, LENGTH_ZIP },
            { PROP_NAME_COUNTRY, LENGTH_COUNTRY },
            { PROP_NAME_PREFIX, LENGTH_NAME_PREFIX },
            { PROP_NAME_FIRST, LENGTH_NAME_FIRST },
            { PROP_NAME_MIDDLE_INITIAL, LENGTH_NAME_MIDDLE_INITIAL },
            { PROP_NAME_LAST, LENGTH_NAME_LAST },
            { PROP_NAME_SUFFIX, LENGTH_NAME_SUFFIX },
            { PROP_NAME_PHONE_1, LENGTH_PHONE_1 },
            { PROP_NAME_PHONE_2, LENGTH_PHONE_2 },
            { PROP_NAME_EMAIL, LENGTH_EMAIL },
            { PROP_NAME_TITLE, LENGTH_TITLE },
        };

        /// <summary>
        /// Passes this class's length table, with the name and value, to CommonValidation; only
        /// names listed in the table have a contact length to look up.
        /// </summary>
        public static object GetValidatedPropertyValue(string propertyName, object value)
        {
            return CommonValidation.GetValidatedPropertyValue(MaxContactLengths, propertyName, value);
        }
    }
}
