/*
 * Loads payments through the payment factory under a single filter. Each payment is wrapped in a
 * PaymentView and appended to the inherited List. Payments that fail to convert are reported
 * through WriteError by their key Guid.
 */
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using System;
using System.Linq;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    public class PaymentReader : TransactionReaderBase
    {
        public PaymentReader(Company company, QueryDeltaState stateBefore)
            : base(company, stateBefore)
        {

        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
            var trxs = company.Factories.PaymentFactory.List();

            LoadModifiers modifiers = LoadModifiers.Create();
            modifiers.Filters = FilterExpression.GreaterThanOrEqual(FilterExpression.Property("Payment.Date"), FilterExpression.Constant(DateTime.Today.AddDays(-90)));
            if (stateBefore != null && !string.IsNullOrEmpty(stateBefore.Value))
            {
                // The caller's stateBefore is changed here: TypeValue is set to DateTime before
                // GetValue supplies the comparison constant, and the object keeps that type
                // afterwards.
                stateBefore.TypeValue = "System.DateTime";
                modifiers.Filters = FilterExpression.AndAlso(modifiers.Filters, FilterExpression.GreaterThan(FilterExpression.Property("Payment.LastSavedAt"), FilterExpression.Constant(stateBefore.GetValue())));
            }

            trxs.Load(modifiers);

            foreach (var entity in trxs.ToArray())
            {
                try
                {
                    List.Add(new PaymentView(entity));
                }
                catch
                {
                    // The bare catch swallows any exception from PaymentView, so one bad payment
                    // costs only its own entry.
                    WriteError("Payment", entity.Key.Guid.ToString());
                }
            }
        }
    }
}
