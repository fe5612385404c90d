/*
 * Gives the company and the previous sync state to TransactionReaderBase and overrides
 * GetAndLoadList. That override builds one filter from a date window, adds a saved-time condition
 * when a prior value exists, loads the matching advance payments in one Load call, and appends a
 * view for each to the inherited List. A payment whose view cannot be built is passed to
 * WriteError and left out of List.
 */
using ZenvatoAPI = Sage.Zenvato.API;
using System;

using global::Sage.Data.Exchange.Common;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// Advanced reader for querying AdvancePayment Data
    /// </summary>
    public class AdvancedPaymentReader : TransactionReaderBase
    {
        /// <summary>
        /// Constructs the setup for the specified company and QueryDeltaState for filtering.
        /// </summary>
        /// <param name="company"></param>
        /// <param name="stateBefore"></param>
        public AdvancedPaymentReader(ZenvatoAPI.Company company, QueryDeltaState stateBefore) 
            : base(company, stateBefore)
        {
        }

        /// <summary>
        /// On top of exisiting queries, this adds logic to filter AdvancePayment Data.
        /// </summary>
        /// <param name="company"></param>
        /// <param name="stateBefore"></param>
        protected override void GetAndLoadList(ZenvatoAPI.Company company, QueryDeltaState stateBefore)
        {
            var advancePayments = company.Factories.AdvancePaymentFactory.List();
            // The modifiers start with only the date bound. DateTime.Today is local midnight, so
            // with >= a payment dated exactly 90 days back is kept and one dated 91 days back is
            // not.
            var advancePaymentModifiers = ZenvatoAPI.Collections.Generic.LoadModifiers.Create();
            advancePaymentModifiers.Filters = ZenvatoAPI.Collections.Generic.FilterExpression.GreaterThanOrEqual(
                ZenvatoAPI.Collections.Generic.FilterExpression.Property("AdvancePayment.Date"),
                ZenvatoAPI.Collections.Generic.FilterExpression.Constant(DateTime.Today.AddDays(-90)));

            // With a null state or an empty Value, the date window is the only filter. Otherwise
            // AndAlso requires both bounds, and the strict GreaterThan drops a payment whose
            // LastSavedAt equals the stored value. The type is written onto the caller's state
            // object before GetValue() builds the constant.
            if (stateBefore != null && !String.IsNullOrEmpty(stateBefore.Value))
            {
                stateBefore.TypeValue = "System.DateTime"; // Force the proper type in this case
                advancePaymentModifiers.Filters = ZenvatoAPI.Collections.Generic.FilterExpression.AndAlso(
                    advancePaymentModifiers.Filters,
                    ZenvatoAPI.Collections.Generic.FilterExpression.GreaterThan(
                        ZenvatoAPI.Collections.Generic.FilterExpression.Property("AdvancePayment.LastSavedAt"),
                        ZenvatoAPI.Collections.Generic.FilterExpression.Constant(stateBefore.GetValue())));
            }

            // Load applies the combined modifiers, so the filter must be complete before this
            // call. The foreach then walks only what was loaded.
            advancePayments.Load(advancePaymentModifiers);
            foreach (var advancePayment in advancePayments)
            {
                // The catch is per record, so one failing payment skips only itself and the loop
                // goes on.
                try
                {
                    List.Add(new AdvancePaymentView(advancePayment));
                }
                catch
                {
                    WriteError("AdvancePayment", advancePayment.Key.Guid.ToString());
                }
            }
        }
    }
}
