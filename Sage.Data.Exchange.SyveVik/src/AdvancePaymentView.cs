/*
 * Presents an advance payment through the shared transaction view as a supplier-linked purchase
 * payment on account, with its amount as the net amount and its remaining amount, negated, as the
 * outstanding balance.
 */
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik {
    class AdvancePaymentView : TransactionView {
        #region Constructors
        public AdvancePaymentView(AdvancePayment myPayment)
            : base(myPayment, null) {
        }
        #endregion

        #region Overridden TransactionView Methods
        protected override LinkTypeEnum GetTrxLinkType() {
            return TrxLinkType;
        }

        protected override string GetTransactionType(object entity) {
            return TrxTypeString;
        }

        protected override decimal GetNetAmount(dynamic payment) {
            return (decimal)payment.Amount;
        }

        protected override decimal GetOutstandingBalance(dynamic entity) {
            // The sign is flipped, so an AmountRemaining of 150 is reported as an outstanding
            // balance of -150.
            return (decimal)(-entity.AmountRemaining);
        }

        protected override string GetDescription(dynamic entity) {
            // Only the first line's description is used, and a payment with no lines yields an
            // empty string instead of an index error.
            if (entity.AdvancePaymentLines.Count > 0) {
                return (string)entity.AdvancePaymentLines[0].Description;
            }
            return string.Empty;
        }
        #endregion

        #region Fields
        private readonly LinkTypeEnum TrxLinkType = LinkTypeEnum.Supplier;
        private readonly string TrxTypeString = "PurchasePaymentOnAccount";
        #endregion
    }
}
