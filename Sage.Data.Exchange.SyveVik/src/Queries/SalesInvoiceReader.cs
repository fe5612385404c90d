/*
 * Filters sales invoices by date and, on a delta run, by save time, then loads them with one call.
 * Each invoice becomes a SalesInvoiceView, which unlike the other views also receives the company.
 * A constructor failure sends the invoice's key Guid to WriteError, and later invoices still load.
 */
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using System;
using System.Linq;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    public class SalesInvoiceReader : TransactionReaderBase
    {
        public SalesInvoiceReader(Company company, QueryDeltaState stateBefore)
            : base(company, stateBefore)
        {

        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
            var trxs = company.Factories.SalesInvoiceFactory.List();

            LoadModifiers modifiers = LoadModifiers.Create();
            // DateTime.Today is midnight, so the inclusive cutoff starts at the beginning of the
            // day 90 days back, whatever time the run starts.
            modifiers.Filters = FilterExpression.GreaterThanOrEqual(FilterExpression.Property("SalesInvoice.Date"), FilterExpression.Constant(DateTime.Today.AddDays(-90)));
            if (stateBefore != null && !string.IsNullOrEmpty(stateBefore.Value))
            {
                stateBefore.TypeValue = "System.DateTime";
                modifiers.Filters = FilterExpression.AndAlso(modifiers.Filters, FilterExpression.GreaterThan(FilterExpression.Property("SalesInvoice.LastSavedAt"), FilterExpression.Constant(stateBefore.GetValue())));
            }

            trxs.Load(modifiers);

            foreach (var entity in trxs.ToArray())
            {
                try
                {
                    // Only this constructor is inside the try, so an exception during Load is not
                    // caught here.
                    List.Add(new SalesInvoiceView(entity, company));
                }
                catch
                {
                    WriteError("SalesInvoice", entity.Key.Guid.ToString());
                }
            }
        }
    }
}
