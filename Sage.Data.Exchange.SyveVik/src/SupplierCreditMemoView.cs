using System;
using System.Dynamic;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Class to expose Supplier Credit Memo transactional data
    /// </summary>
    internal class SupplierCreditMemoView : TransactionView
    {
        #region Fields
        private readonly TransactionView.LinkTypeEnum TrxLinkType = TransactionView.LinkTypeEnum.Supplier;
        private readonly string TrxTypeString = "PurchaseCredit";

        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Construct a new instance of a supplier credit memo
        /// </summary>
        /// <param name="company">A reference to the currently open Sage 50 US company</param>
        /// <param name="myCreditMemo">The Sage 50 US PurchaseCredit entity</param>
        public SupplierCreditMemoView(Sage.Zenvato.API.Company company, Sage.Zenvato.API.VendorCreditMemo myCreditMemo)
            : base(myCreditMemo, company)
        {
        }
        #endregion // Constructor

        #region Provider specific methods
        protected override TransactionView.LinkTypeEnum GetTrxLinkType()
        {
            return this.TrxLinkType;
        }

        /// <summary>
        /// Gets the transactional type as a string
        /// </summary>
        protected override string GetTransactionType(dynamic entity)
        {
            return this.TrxTypeString;
        }

        /// <summary>
        /// Gets the credit memo description
        /// Uses the first purchase line description, else the first invoice line description, or returns internal note
        /// </summary>
        /// <param name="entity">A reference to the Sage 50 US credit memo object</param>
        protected override string GetDescription(dynamic entity)
        {
            return (entity.ApplyToPurchasesLines.Count > 0) ? entity.ApplyToPurchasesLines[0].Description : (entity.ApplyToInvoiceLines.Count > 0) ? entity.ApplyToInvoiceLines[0].Description : entity.InternalNote;
        }

        /// <summary>
        /// Gets the entity total
        /// </summary>
        protected override decimal GetNetAmount(dynamic entity)
        {
            return entity.Amount;
        }

        /// <summary>
        /// Gets the originator id
        /// Assumes single invoice application, returns the invoice guid if exists or an empty guid
        /// </summary>
        /// <param name="entity">A reference to the Sage 50 US credit memo object</param>
        protected override string GetOriginatorId(dynamic entity)
        {
            // a purchase credit maybe applied to an invoice
            return (entity.ApplyToInvoiceLines.Count > 0) ? entity.ApplyToInvoiceLines[0].PurchaseInvoiceLineReference.Load(MyCompany).ParentTransactionReference.Guid.ToString() : Guid.Empty.ToString();
        }

        /// <summary>
        /// Gets the originator type
        /// Assumes single invoice application returns invoice type if exists
        /// </summary>
        /// <param name="entity">A reference to the Sage 50 US credit memo object</param>
        protected override string GetOriginatorType(dynamic entity)
        {
            // a credit memo may be applied to an invoice
            return (entity.ApplyToInvoiceLines.Count > 0) ? typeof(Sage.Zenvato.API.PurchaseInvoice).Name : String.Empty;
        }

        /// <summary>
        /// Gets the credit memo status, paid when nothing is due
        /// </summary>
        protected override string GetStatus(dynamic entity)
        {
            return (entity.AmountDue == 0) ? "Paid" : "NotPaid";
        }

        /// <summary>
        /// Gets the credit memo outstanding balance
        /// Outstanding balance is defined as negative of amount due in Sage 50 US for credit memo
        /// </summary>
        /// <param name="entity">A reference to the Sage 50 US credit memo object</param>
        protected override decimal GetOutstandingBalance(dynamic entity)
        {
            // Credit memo amount due reflects the outstanding balance as a positive number
            return -entity.AmountDue;
        }

        /// <summary>
        /// Gets the due date, which is read only in Sage 50
        /// </summary>
        protected override string GetDueDate(dynamic entity)
        {
            return entity.DateDue.ToString(DATE_FORMAT_STRING);
        }
        #endregion // Provider specific methods
    }
}
