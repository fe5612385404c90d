/*
 * Maps a supplier receipt onto the shared transaction record by overriding the base view's hooks.
 * Each receipt is tagged as a supplier-linked purchase credit, and both its net amount and its
 * outstanding balance come from the receipt's single Amount.
 */
using System;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    class VendorReceiptView : TransactionView
    {
        #region Private Fields
        private readonly LinkTypeEnum TrxLinkType = LinkTypeEnum.Supplier;
        private readonly string TrxTypeString = "PurchaseCredit";
        #endregion


        #region Constructor
        public VendorReceiptView(VendorReceipt myReceipt) : base(myReceipt, null) { }
        #endregion


        #region Protected Methods
        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }
        #endregion


        #region Data Methods

        protected override string GetTransactionType(dynamic entity)
        {
            return TrxTypeString;
        }

        protected override decimal GetNetAmount(dynamic entity)
        {
            return entity.Amount;
        }

        protected override decimal GetOutstandingBalance(dynamic entity)
        {
            return entity.Amount;
        }

        protected override string GetDescription(dynamic entity)
        {
            // Only the first line's description is used, and a receipt with no lines gets an empty
            // description.
            if (entity.VendorReceiptLines.Count > 0)
                return entity.VendorReceiptLines[0].Description;
            return String.Empty;
        }
        #endregion
    }
}
