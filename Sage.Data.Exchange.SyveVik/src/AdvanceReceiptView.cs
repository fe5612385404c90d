/*
 * Presents a customer advance receipt as a transaction: linked to a customer, typed as a sales
 * receipt on account, with its amount as the net amount. The outstanding balance is the remaining
 * amount negated, so 50 left on a receipt shows as -50, and the description is the first line's
 * description, or empty when there are no lines.
 */
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// A customer's receipt on account (a prepayment) as a transaction.
    /// </summary>
    class AdvanceReceiptView : TransactionView
    {
        private readonly LinkTypeEnum TrxLinkType = LinkTypeEnum.Customer;
        private readonly string TrxTypeString = "SalesReceiptOnAccount";

        public AdvanceReceiptView(AdvanceReceipt myReceipt)
            : base(myReceipt, null)
        {
        }

        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }

        protected override string GetTransactionType(object entity)
        {
            return TrxTypeString;
        }

        protected override decimal GetNetAmount(dynamic receipt)
        {
            return (decimal)receipt.Amount;
        }

        protected override decimal GetOutstandingBalance(dynamic entity)
        {
            return (decimal)(-entity.AmountRemaining);
        }

        protected override string GetDescription(dynamic entity)
        {
            if (entity.AdvanceReceiptLines.Count > 0)
            {
                return (string)entity.AdvanceReceiptLines[0].Description;
            }
            return string.Empty;
        }
    }
}
