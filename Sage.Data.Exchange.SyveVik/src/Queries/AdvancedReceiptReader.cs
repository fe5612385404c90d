/*
 * Gives the company and the prior sync state to TransactionReaderBase and supplies GetAndLoadList,
 * which fills the inherited List with advance receipt views. It chains two steps: it composes a
 * LoadModifiers filter on receipt date and, if a prior value is set, on LastSavedAt, and then it
 * loads the receipts once and wraps each one. A receipt whose view throws is recorded through
 * WriteError by its key Guid, and the rest are still added.
 */
using ZenvatoAPI = Sage.Zenvato.API;
using System;

using global::Sage.Data.Exchange.Common;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// Advanced reader for querying AdvanceReceipt Data
    /// </summary>
    public class AdvancedReceiptReader : TransactionReaderBase
    {
        /// <summary>
        /// Constructs the setup for the specified company and QueryDeltaState for filtering.
        /// </summary>
        /// <param name="company"></param>
        /// <param name="stateBefore"></param>
        public AdvancedReceiptReader(ZenvatoAPI.Company company, QueryDeltaState stateBefore) 
            : base(company, stateBefore)
        {
        }

        /// <summary>
        /// On top of exisiting queries, this adds logic to filter AdvanceReceipt Data.
        /// </summary>
        /// <param name="company"></param>
        /// <param name="stateBefore"></param>
        protected override void GetAndLoadList(ZenvatoAPI.Company company, QueryDeltaState stateBefore)
        {
            ZenvatoAPI.AdvanceReceiptList advanceReceipts = company.Factories.AdvanceReceiptFactory.List();
            // A fresh LoadModifiers holds the date bound first. Because DateTime.Today has no time
            // part, the window begins at midnight 90 days ago and includes that whole day.
            ZenvatoAPI.Collections.Generic.LoadModifiers advanceReceiptModifiers = ZenvatoAPI.Collections.Generic.LoadModifiers.Create();
            advanceReceiptModifiers.Filters = ZenvatoAPI.Collections.Generic.FilterExpression.GreaterThanOrEqual(
                ZenvatoAPI.Collections.Generic.FilterExpression.Property("AdvanceReceipt.Date"),
                ZenvatoAPI.Collections.Generic.FilterExpression.Constant(DateTime.Today.AddDays(-90)));

            // The watermark applies only when the state exists and its Value is non-empty. It is
            // ANDed onto the date bound, so a receipt must be both recent and saved strictly later
            // than the stored value. Setting TypeValue changes the caller's state object and
            // precedes GetValue().
            if (stateBefore != null && !String.IsNullOrEmpty(stateBefore.Value))
            {
                stateBefore.TypeValue = "System.DateTime"; // Force the proper type in this case
                advanceReceiptModifiers.Filters = ZenvatoAPI.Collections.Generic.FilterExpression.AndAlso(
                    advanceReceiptModifiers.Filters,
                    ZenvatoAPI.Collections.Generic.FilterExpression.GreaterThan(
                        ZenvatoAPI.Collections.Generic.FilterExpression.Property("AdvanceReceipt.LastSavedAt"),
                        ZenvatoAPI.Collections.Generic.FilterExpression.Constant(stateBefore.GetValue())));
            }

            // All filtering is handed to Load at once, and the loop below sees only the receipts
            // it returned.
            advanceReceipts.Load(advanceReceiptModifiers);

            foreach (ZenvatoAPI.AdvanceReceipt advanceReceipt in advanceReceipts)
            {
                // An exception from the AdvanceReceiptView constructor is swallowed here, so List
                // holds only receipts whose views were built. The failed receipt is identified by
                // its key Guid.
                try
                {
                    List.Add(new AdvanceReceiptView(advanceReceipt));
                }
                catch
                {
                    WriteError("AdvanceReceipt", advanceReceipt.Key.Guid.ToString());
                }
            }
        }
    }
}
