/*
 * Gives the company and the previous sync state to TransactionReaderBase and implements
 * GetAndLoadList to produce purchase invoice views in the inherited List. The filter always limits
 * the invoice date to the last 90 days and narrows further by LastSavedAt when a prior value
 * exists. Load runs once with that filter. Unlike the payment and receipt readers, each view also
 * receives the company, and any view that throws is reported through WriteError rather than
 * stopping the loop.
 */
using ZenvatoAPI = Sage.Zenvato.API;
using System;

using global::Sage.Data.Exchange.Common;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// Advanced reader for querying PurchaseInvoice Data
    /// </summary>
    public class PurchaseInvoiceReader : TransactionReaderBase
    {
        /// <summary>
        /// Constructs the setup for the specified company and QueryDeltaState for filtering.
        /// </summary>
        /// <param name="company"></param>
        /// <param name="stateBefore"></param>
        public PurchaseInvoiceReader(ZenvatoAPI.Company company, QueryDeltaState stateBefore) 
            : base(company, stateBefore)
        {
        }

        /// <summary>
        /// On top of exisiting queries, this adds logic to filter PurchaseInvoice Data.
        /// </summary>
        /// <param name="company"></param>
        /// <param name="stateBefore"></param>
        protected override void GetAndLoadList(ZenvatoAPI.Company company, QueryDeltaState stateBefore)
        {
            ZenvatoAPI.PurchaseInvoiceList purchaseInvoices = company.Factories.PurchaseInvoiceFactory.List();
            // Only the date bound is set at first. DateTime.Today is midnight, so >= keeps
            // invoices dated on the 90th day back and everything after it.
            ZenvatoAPI.Collections.Generic.LoadModifiers purchaseInvoiceModifiers = ZenvatoAPI.Collections.Generic.LoadModifiers.Create();
            purchaseInvoiceModifiers.Filters = ZenvatoAPI.Collections.Generic.FilterExpression.GreaterThanOrEqual(
                ZenvatoAPI.Collections.Generic.FilterExpression.Property("PurchaseInvoice.Date"),
                ZenvatoAPI.Collections.Generic.FilterExpression.Constant(DateTime.Today.AddDays(-90)));

            // A missing state or an empty Value leaves the date bound alone. Otherwise AndAlso
            // adds a strict LastSavedAt > stored value test, and an invoice saved at exactly that
            // moment is excluded. TypeValue is set on the shared state object before GetValue() is
            // read.
            if (stateBefore != null && !String.IsNullOrEmpty(stateBefore.Value))
            {
                stateBefore.TypeValue = "System.DateTime"; // Force the proper type in this case
                purchaseInvoiceModifiers.Filters = ZenvatoAPI.Collections.Generic.FilterExpression.AndAlso(
                    purchaseInvoiceModifiers.Filters,
                    ZenvatoAPI.Collections.Generic.FilterExpression.GreaterThan(
                        ZenvatoAPI.Collections.Generic.FilterExpression.Property("PurchaseInvoice.LastSavedAt"),
                        ZenvatoAPI.Collections.Generic.FilterExpression.Constant(stateBefore.GetValue())));
            }

            // Load takes the finished modifiers, and the foreach iterates the invoices it loaded.
            purchaseInvoices.Load(purchaseInvoiceModifiers);
            foreach (ZenvatoAPI.PurchaseInvoice purchaseInvoice in purchaseInvoices)
            {
                try
                {
                    // PurchaseInvoiceView receives the company as well as the invoice. If its
                    // constructor throws, that invoice is skipped and logged by its key Guid.
                    List.Add(new PurchaseInvoiceView(purchaseInvoice, company));
                }
                catch
                {
                    WriteError("PurchaseInvoice", purchaseInvoice.Key.Guid.ToString());
                }
            }
        }
    }
}
