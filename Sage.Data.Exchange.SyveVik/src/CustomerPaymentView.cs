/*
 * Adapts a CustomerPayment to the TransactionView base by supplying the type, amounts and
 * description it asks for through overrides. The type is always "SalesCredit", the net amount is
 * the payment's Amount, and the outstanding balance is its AmountRemaining.
 */
using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    internal class CustomerPaymentView : TransactionView
    {
        private readonly string TrxTypeString = "SalesCredit";
        private readonly LinkTypeEnum TrxLinkType;

        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }

        /// <summary>
        /// The entity is dynamic, so members such as Amount and AmountRemaining are resolved at run
        /// time, and a missing member fails only when it is called.
        /// </summary>
        protected override string GetTransactionType(dynamic entity)
        {
            return TrxTypeString;
        }

        protected override decimal GetNetAmount(dynamic payment)
        {
            return payment.Amount;
        }

        protected override decimal GetOutstandingBalance(dynamic entity)
        {
            return entity.AmountRemaining;
        }

        /// <summary>
        /// Uses the first payment line's description, or an empty string when the payment has no
        /// lines.
        /// </summary>
        protected override string GetDescription(dynamic entity)
        {
            if (entity.CustomerPaymentLines.Count > 0)
            {
                return entity.CustomerPaymentLines[0].Description;
            }
            else
            {
                return String.Empty;
            }
        }

        public CustomerPaymentView(CustomerPayment myPayment) : base(myPayment, null)
        {
        }
    }
}
