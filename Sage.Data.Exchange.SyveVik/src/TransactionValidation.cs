/*
 * Hands transaction string length limits, keyed by property name, to CommonValidation together
 * with the property name and the value to check.
 */
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    public static class TransactionValidation
	{
		/// <summary>
		/// Keep these fields above the dictionary: static fields initialize in textual order, so if
		/// they were placed below it they would still be null or zero when it is built.
		/// </summary>
		public static readonly string PROP_NAME_REFERENCE = "Reference";
		public static readonly int LENGTH_REFERENCE = 20;

		public static readonly string PROP_NAME_DESCRIPTION = "Description";
		public static readonly int LENGTH_DESCRIPTION = 160;

		//Max lengths for string fields that come from library properties
		private static Dictionary<string, int> MaxTransactionLengths = new Dictionary<string, int>
		{
			{ PROP_NAME_REFERENCE, LENGTH_REFERENCE },
			{ PROP_NAME_DESCRIPTION, LENGTH_DESCRIPTION },
		};

		public static object GetValidatedPropertyValue(string propertyName, object value)
		{
			return CommonValidation.GetValidatedPropertyValue(MaxTransactionLengths, propertyName, value);
		}
	}
}
