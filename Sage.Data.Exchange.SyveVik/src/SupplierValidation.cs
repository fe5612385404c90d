/*
 * Holds the maximum lengths for supplier properties and passes that table, together with a
 * property name and value, to CommonValidation to get the value to use.
 */
using System.Collections.Generic;

using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik
{
    public static class SupplierValidation
    {

        public static readonly string PROP_NAME_REFERENCE = "code";
        public static readonly int LENGTH_REFERENCE = 20;

        public static readonly string PROP_NAME_COMPANY_NAME = "description";
        public static readonly int LENGTH_COMPANY_NAME = 39;

        public static readonly string PROP_NAME_WEBSITE = "social.website";
        public static readonly int LENGTH_WEBSITE = 255;

        /// <summary>
        /// Static field initializers run in textual order, so the key and length constants must
        /// stay declared above this table; otherwise their values would still be null or zero when
        /// the table is filled.
        /// </summary>
        private static Dictionary<string, int> MaxVendorLengths = new Dictionary<string, int>
        {
            { PROP_NAME_REFERENCE,    LENGTH_REFERENCE },
            { PROP_NAME_COMPANY_NAME, LENGTH_COMPANY_NAME },
            { PROP_NAME_WEBSITE,      LENGTH_WEBSITE     }
        };

        public static object GetValidatedPropertyValue(string propertyName, object value)
        {
            return CommonValidation.GetValidatedPropertyValue(MaxVendorLengths, propertyName, value);
        }

    }
}
