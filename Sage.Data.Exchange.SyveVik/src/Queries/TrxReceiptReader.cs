/*
 * Builds a date filter for receipts, loads the matching receipts from the company's receipt
 * factory in one call, and wraps each in a ReceiptView appended to the inherited List. A receipt
 * whose conversion throws is passed to WriteError by its key Guid instead of stopping the run.
 */
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using System;
using System.Linq;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    public class TrxReceiptReader : TransactionReaderBase
    {
        public TrxReceiptReader(Company company, QueryDeltaState stateBefore)
            : base(company, stateBefore)
        {

        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
            var trxs = company.Factories.ReceiptFactory.List();

            LoadModifiers modifiers = LoadModifiers.Create();
            modifiers.Filters = FilterExpression.GreaterThanOrEqual(FilterExpression.Property("Receipt.Date"), FilterExpression.Constant(DateTime.Today.AddDays(-90)));
            if (stateBefore != null && !string.IsNullOrEmpty(stateBefore.Value))
            {
                stateBefore.TypeValue = "System.DateTime";
                // AndAlso keeps the 90-day floor on delta runs too, and the strict GreaterThan
                // leaves out a receipt saved exactly at the stored instant.
                modifiers.Filters = FilterExpression.AndAlso(modifiers.Filters, FilterExpression.GreaterThan(FilterExpression.Property("Receipt.LastSavedAt"), FilterExpression.Constant(stateBefore.GetValue())));
            }

            trxs.Load(modifiers);

            foreach (var entity in trxs.ToArray())
            {
                try
                {
                    List.Add(new ReceiptView(entity));
                }
                catch
                {
                    WriteError("Receipt", entity.Key.Guid.ToString());
                }
            }
        }
    }
}
