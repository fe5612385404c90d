/*
 * Presents a supplier payment as a transaction for the base view, giving a fixed link type and
 * type name, the payment's memo and amount, and an originator taken from its first applied invoice
 * line.
 */
using System;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Common;
using ZenvatoAPI = Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
	internal class PaymentView : TransactionView
	{
        private readonly LinkTypeEnum TrxLinkType = LinkTypeEnum.Supplier;
        private readonly string TrxTypeString    = "PurchasePayment";

        public PaymentView(ZenvatoAPI.Payment myPayment) : base(myPayment, null) { }

        protected override LinkTypeEnum GetTrxLinkType()                     { return TrxLinkType; }

        protected override string GetTransactionType(object entity)  { return TrxTypeString; }

        protected override string GetDescription(dynamic payment)     { return payment.Memo; }

        protected override decimal GetNetAmount(dynamic payment)      { return payment.Amount; }

        protected override string GetOriginatorId(dynamic payment)
        {
            // With two applied invoice lines, only the first invoice's Guid is reported; with
            // none, the empty Guid's string is returned rather than null.
            return (payment.ApplyToInvoiceLines.Count > 0) ? payment.ApplyToInvoiceLines[0].InvoiceReference.Guid.ToString() : Guid.Empty.ToString();
        }

        protected override String GetOriginatorType(dynamic payment)
        {
            // Unlike the originator id, the type is null when no invoice lines are applied.
            return (payment.ApplyToInvoiceLines.Count > 0) ? payment.ApplyToInvoiceLines[0].InvoiceReference.SpecializedType.Name : null;
        }
    }
}
