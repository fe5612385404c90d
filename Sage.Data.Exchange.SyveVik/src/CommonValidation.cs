using System;
using System.Collections.Generic;


namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Common validation functions
    /// </summary>
    public static class CommonValidation
    {
        /// <summary>
        /// Method to automatically crop a string value to restrict length
        /// for injection into Data Entity object after being called from Mapper
        /// </summary>
        /// <param name="entityMaxLengths">Assoaciative array of Property names and max lengths</param>
        /// <param name="propertyName">Name of receiving property</param>
        /// <param name="value">Mapper's store value written to receiving property</param>
        public static object GetValidatedPropertyValue(Dictionary<string, int> entityMaxLengths, string propertyName, object value)
        {
            // If object is null or we do not have a valid value type then return as-is
            if (value == null || !entityMaxLengths.ContainsKey(propertyName))
                return value;

            string valStr = Convert.ToString(value);

            // Get the maximum allowable length of the property value
            int maxLength = entityMaxLengths[propertyName];

            // If incoming value string length is within the allowable range
            // then return as-is
            // otherwise truncate the value and return
            if (valStr.Length <= maxLength)
                return valStr;
            else
                return valStr.Substring(0, maxLength);
        }
    }
}
