/*
 * Maps the API's customer credit status enum to readable descriptions and to a fixed list of rows
 * for picking a status. Each row holds the member name, its number written in decimal, and the
 * description, which comes from the one description table so the list and the lookups never
 * disagree.
 */
using System.Collections.Generic;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    internal class CustomerCreditStatuses
    {
        private static readonly Dictionary<int, string> CreditDescriptions = new Dictionary<int, string>
        {
            {(int)CustomerCreditStatus.eCreditStatusNoLimit, "No credit limit"},
            {(int)CustomerCreditStatus.eCreditStatusNotifyOverLimit, "Notify over limit"},
            {(int)CustomerCreditStatus.eCreditStatusAlwaysNotify, "Always notify"},
            {(int)CustomerCreditStatus.eCreditStatusHoldOverLimit, "Hold over limit"},
            {(int)CustomerCreditStatus.eCreditStatusAlwaysHold, "Always hold"}
        };

        /// <summary>
        /// Static fields initialize in the order they are written, so this list must stay below the
        /// description table it indexes; if it were moved above, the table would still be null.
        /// </summary>
        private static readonly List<object[]> CreditStatusList = new List<object[]>
        {
            new object[] { CustomerCreditStatus.eCreditStatusNoLimit.ToString(), CustomerCreditStatus.eCreditStatusNoLimit.ToString("D"), CreditDescriptions[(int)CustomerCreditStatus.eCreditStatusNoLimit] },
            new object[] { CustomerCreditStatus.eCreditStatusNotifyOverLimit.ToString(), CustomerCreditStatus.eCreditStatusNotifyOverLimit.ToString("D"), CreditDescriptions[(int)CustomerCreditStatus.eCreditStatusNotifyOverLimit] },
            new object[] { CustomerCreditStatus.eCreditStatusAlwaysNotify.ToString(), CustomerCreditStatus.eCreditStatusAlwaysNotify.ToString("D"), CreditDescriptions[(int)CustomerCreditStatus.eCreditStatusAlwaysNotify] },
            new object[] { CustomerCreditStatus.eCreditStatusHoldOverLimit.ToString(), CustomerCreditStatus.eCreditStatusHoldOverLimit.ToString("D"), CreditDescriptions[(int)CustomerCreditStatus.eCreditStatusHoldOverLimit] },
            new object[] { CustomerCreditStatus.eCreditStatusAlwaysHold.ToString(), CustomerCreditStatus.eCreditStatusAlwaysHold.ToString("D"), CreditDescriptions[(int)CustomerCreditStatus.eCreditStatusAlwaysHold] },
        };

        /// <summary>
        /// Returns the shared list itself, so any change a caller makes to it is seen by every
        /// later caller.
        /// </summary>
        public static List<object[]> GetCreditStatusList()
        {
            return CreditStatusList;
        }

        public static string GetCreditStatusId(CustomerCreditStatus currentCreditStatus)
        {
            return currentCreditStatus.ToString();
        }

        /// <summary>
        /// Looks the description up by the enum's integer value; a value missing from the table
        /// throws KeyNotFoundException.
        /// </summary>
        public static string GetCreditPosition(CustomerCreditStatus currentCreditStatus)
        {
            return CreditDescriptions[(int)currentCreditStatus];
        }
    }
}
