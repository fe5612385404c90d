using System;
using System.Linq;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Gets a list of receipts available to the user.
    /// </summary>

    public class ReceiptView : Sage.Data.Exchange.SyveVik.TransactionView
    {
        private readonly string TrxTypeString = "SalesReceipt";
        private readonly TransactionView.LinkTypeEnum TrxLinkType;

        /// <summary>
        /// Get the Transaction Link Type for the ReceiptView Class
        /// </summary>
        /// <returns>the transaction link type for the view</returns>
        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }

        /// <summary>
        /// Get the Transaction Type for the Record
        /// </summary>
        /// <param name="entity">the object being queried</param>
        /// <returns>the transaction type string</returns>
        protected override string GetTransactionType(object entity)
        {
            return TrxTypeString;
        }

        /// <summary>
        /// Given a receipt, return the description of its first applied line.
        /// </summary>
        /// <param name="receipt">an entity returned in the enumeration from the native SDK</param>
        /// <returns>A string description of the transaction</returns>
        protected override string GetDescription(object receipt)
        {
            return (((dynamic)receipt).ApplyToInvoiceLines.Count > 0) ?
                (string)((dynamic)receipt).ApplyToInvoiceLines[0].Description :
                (((dynamic)receipt).ApplyToSalesLines.Count > 0) ?
                    (string)((dynamic)receipt).ApplyToSalesLines[0].Description : string.Empty;
        }

        protected override decimal GetNetAmount(object receipt)
        {
            return (decimal)(((dynamic)receipt).Amount - ((dynamic)receipt).SalesTaxAmount);
        }

        protected override string GetOriginatorId(object receipt)
        {
            return (((dynamic)receipt).ApplyToInvoiceLines.Count > 0)
                ? (string)(((dynamic)receipt).ApplyToInvoiceLines[0].InvoiceReference).Guid.ToString()
                : Guid.Empty.ToString();
        }

        protected override string GetOriginatorType(object receipt)
        {
            return (((dynamic)receipt).ApplyToInvoiceLines.Count > 0)
                ? (string)(((dynamic)receipt).ApplyToInvoiceLines[0].InvoiceReference.SpecializedType).Name
                : null;
        }
        protected override string GetTaxAmounts(object entity)
        {
            return GetTaxAmountsHelper((dynamic)entity);
        }
        public ReceiptView(Sage.Zenvato.API.Receipt myReceipt)
            : base(myReceipt, null)
        {
        }
    }
}
