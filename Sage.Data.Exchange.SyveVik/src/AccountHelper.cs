using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// This class is meant to contain Account related helper methods that could be used on 
    /// either export or import.
    /// This class is considered under systemwide, thus will not be supported by default.
    /// </summary>
    public static class AccountHelper
    {
        /// <summary>
        /// This method wraps the actual Account.GetEndingBalance and just returns zero if
        /// the API complains with an exception.
        /// </summary>
        /// <param name="myAccount">The Zenvato API account object</param>
        /// <param name="date">The date to query</param>
        /// <returns>The ending balance or zero if exception</returns>
        public static decimal GetEndingBalanceHelper(Account myAccount, DateTime date)
        {
            try
            {
                return myAccount.GetEndingBalance(date);
            }
            catch
            {
                return decimal.Zero;
            }
        }
    }
}
