using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// View Mode of Purchase Invoice Object.
    /// </summary>
    internal class PurchaseInvoiceView : TransactionView
    {
        #region Constants

        private readonly LinkTypeEnum TrxLinkType = LinkTypeEnum.Supplier;
        private readonly string TrxTypeString = nameof(PurchaseInvoice);
        #endregion Constants

        #region Constructor
        /// <summary>
        /// Initializes the PurchaseInvoiceView with ZenvaTo Objects.
        /// </summary>
        /// <param name="myInvoice">Zenvato's PurchaseInvoice.</param>
        /// <param name="company">Zenvato's Company.</param>
        public PurchaseInvoiceView(PurchaseInvoice myInvoice, Company company) : base(myInvoice, company) { }
        #endregion Constructor
        
        #region Overrides

        /// <summary>
        /// Returns the link type of the transaction: Supplier
        /// </summary>
        /// <returns></returns>
        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }

        /// <summary>
        /// Returns the type of the transaction: PurchaseInvoice
        /// </summary>
        /// <returns></returns>
        protected override string GetTransactionType(Object entity)
        {
            return TrxTypeString;
        }

        /// <summary>
        /// Returns the Description of the transaction.
        /// </summary>
        /// <param name="invoice">PurchaseInvoice</param>
        /// <returns>Description of the first ApplyToOrderLine if there is one, otherwise of the first ApplyToPurchasesLine,
        /// otherwise an empty string.</returns>
        protected override string GetDescription(Object invoice)
        {
            return ((dynamic)invoice).ApplyToOrderLines.Count > 0 ? (string)((dynamic)invoice).ApplyToOrderLines[0].Description : 
                (((dynamic)invoice).ApplyToPurchasesLines.Count > 0 ? (string)((dynamic)invoice).ApplyToPurchasesLines[0].Description : string.Empty);
        }

        /// <summary>
        /// Returns the Net amount of the transaction.
        /// </summary>
        /// <param name="invoice"></param>
        /// <returns></returns>
        protected override decimal GetNetAmount(Object invoice)
        {
            return (decimal)((dynamic)invoice).Amount;
        }

        /// <summary>
        /// Returns the Originator ID of the transaction.
        /// </summary>
        /// <param name="invoice">PurchaseInvoice</param>
        /// <returns>Guid of the purchase order referenced by the first ApplyToOrderLine, or an empty Guid 
        /// when the invoice has no ApplyToOrderLines.</returns>
        protected override string GetOriginatorId(Object invoice)
        {
            return ((dynamic)invoice).ApplyToOrderLines.Count > 0 ? (string)((dynamic)invoice).ApplyToOrderLines[0].PurchaseOrderLineReference
                .Load(MyCompany).ParentTransactionReference.Guid.ToString() : Guid.Empty.ToString();
        }

        /// <summary>
        /// Returns the Originator Type of the transaction.
        /// </summary>
        /// <param name="invoice">PurchaseInvoice</param>
        /// <returns>PurchaseOrder when the invoice has ApplyToOrderLines, otherwise null.</returns>
        protected override string GetOriginatorType(Object invoice)
        {
            return ((dynamic)invoice).ApplyToOrderLines.Count > 0 ? typeof(PurchaseOrder).Name : null;
        }

        /// <summary>
        /// Return Status of Invoice.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override string GetStatus(Object entity)
        {
            return ((dynamic)entity).AmountDue == 0 ? "Paid" : "NotPaid";
        }

        /// <summary>
        /// Return Outstanding Balance of Invoice.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override decimal GetOutstandingBalance(Object entity)
        {
            return (decimal)((dynamic)entity).AmountDue;
        }

        /// <summary>
        /// Returns Due Date formatted by DATE_FORMAT_STRING.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override string GetDueDate(Object entity)
        {
            return (string)((dynamic)entity).DateDue.ToString(DATE_FORMAT_STRING);
        }
        #endregion Overrides
    }
}
