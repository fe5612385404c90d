using System;
using Sage.Zenvato.API;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik.TransactionHelpers;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Encapsulates access to CustomerCreditMemo
    /// </summary>
    public class CustomerCreditMemoView : TransactionView
    {
        private readonly TransactionView.LinkTypeEnum TrxLinkType;
        private readonly string TrxTypeString = "SalesCredit";

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="company">Sage Zenvato company object to which this view should communicate to</param>
        /// <param name="myCreditMemo">Zenvato CustomerCreditMemo object to base the new instance on</param>
        public CustomerCreditMemoView(Company company, CustomerCreditMemo myCreditMemo)
            : base(myCreditMemo, company)
        {
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Gets the outstanding balance of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        /// <returns></returns>
        protected override decimal GetOutstandingBalance(object entity)
        {
            dynamic TransactionObject = entity;
            return TransactionObject.AmountDue;
        }

        /// <summary>
        /// Gets the link type of the transaction.
        /// </summary>
        /// <returns></returns>
        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }

        /// <summary>
        /// Gets the transaction type.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        /// <returns></returns>
        protected override string GetTransactionType(object entity)
        {
            return TrxTypeString;
        }

        /// <summary>
        /// Gets the status of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        /// <returns></returns>
        protected override string GetStatus(object entity)
        {
            dynamic Transaction = entity;
            if (Transaction.AmountDue == 0)
            {
                return "Paid";
            }
            return "NotPaid";
        }

        /// <summary>
        /// Gets the due date of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        /// <returns></returns>
        protected override string GetDueDate(object entity)
        {
            dynamic Transaction = entity;
            return Transaction.DateDue.ToString(DATE_FORMAT_STRING);
        }

        /// <summary>
        /// Gets the description of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        protected override string GetDescription(object entity)
        {
            dynamic Transaction = entity;
            if (Transaction.ApplyToSalesLines.Count > 0)
            {
                return Transaction.ApplyToSalesLines[0].Description;
            }
            if (Transaction.ApplyToInvoiceLines.Count > 0)
            {
                return Transaction.ApplyToInvoiceLines[0].Description;
            }
            return Transaction.InternalNote;
        }

        /// <summary>
        /// Gets the net amount of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        /// <returns></returns>
        protected override decimal GetNetAmount(object entity)
        {
            dynamic Transaction = entity;
            return Transaction.Amount - Transaction.SalesTaxAmount;
        }

        /// <summary>
        /// Gets the originator id of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        protected override string GetOriginatorId(object entity)
        {
            dynamic Transaction = entity;
            if (Transaction.ApplyToInvoiceLines.Count > 0)
            {
                return Transaction.ApplyToInvoiceLines[0].SalesInvoiceLineReference.Load(MyCompany).ParentTransactionReference.Guid.ToString();
            }
            return Guid.Empty.ToString();
        }

        /// <summary>
        /// Gets the originator type of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        /// <returns></returns>
        protected override string GetOriginatorType(object entity)
        {
            dynamic Transaction = entity;
            if (Transaction.ApplyToInvoiceLines.Count > 0)
            {
                return typeof(SalesInvoice).Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the Tax Amounts of the transaction.
        /// </summary>
        /// <param name="entity">The transaction.</param>
        protected override string GetTaxAmounts(object entity)
        {
            dynamic Transaction = entity;
            return GetTaxAmountsHelper(Transaction);
        }

        #endregion Protected Methods
    }
}
