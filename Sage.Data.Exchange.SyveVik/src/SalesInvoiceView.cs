/*
 * Adapts a SalesInvoice to the TransactionView base by overriding the hooks through which the base
 * reads transaction values. Each hook receives the entity as Object and reads its members through
 * dynamic, so member names resolve only at run time. Description, originator id and originator
 * type inspect the invoice's applied lines in the same order: sales order lines first, then
 * proposal lines. The constructor hands the invoice and company to the base, and MyCompany is used
 * later to load referenced lines.
 */
using System;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    class SalesInvoiceView : TransactionView
    {
        private readonly String TrxTypeString = "SalesInvoice";
        private readonly LinkTypeEnum TrxLinkType;

        public SalesInvoiceView(SalesInvoice myInvoice, Company company) : base(myInvoice, company) { }

        #region TransactionView Extended Methods

        protected override LinkTypeEnum GetTrxLinkType()
        {
            return TrxLinkType;
        }

        protected override String GetTransactionType(Object entity)
        {
            return TrxTypeString;
        }

        /// <summary>
        /// Only the first applied line's description is used: sales order lines win over proposal
        /// lines, which win over plain sales lines. An invoice with no applied lines gets an empty
        /// string.
        /// </summary>
        protected override String GetDescription(Object invoice)
        {
            if (((dynamic)invoice).ApplyToSalesOrderLines.Count > 0)
            {
                return ((dynamic)invoice).ApplyToSalesOrderLines[0].Description;
            }
            else if (((dynamic)invoice).ApplyToProposalLines.Count > 0)
            {
                return ((dynamic)invoice).ApplyToProposalLines[0].Description;
            }
            else if (((dynamic)invoice).ApplyToSalesLines.Count > 0)
            {
                return ((dynamic)invoice).ApplyToSalesLines[0].Description;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Net is gross minus tax. For example, Amount 110 with SalesTaxAmount 10 gives 100.
        /// </summary>
        protected override decimal GetNetAmount(Object invoice)
        {
            return (invoice as dynamic).Amount - (invoice as dynamic).SalesTaxAmount;
        }

        protected override String GetOriginatorId(Object invoice)
        {
            //This should be the Guid of the parent where *this* SI is applied
            if (((dynamic)invoice).ApplyToSalesOrderLines.Count > 0)
            {
                // The referenced line is loaded for MyCompany so its parent transaction's Guid can
                // be read, and only the first applied line is consulted.
                return ((dynamic)invoice).ApplyToSalesOrderLines[0].SalesOrderLineReference.Load(MyCompany).ParentTransactionReference.Guid.ToString();
            }
            else if (((dynamic)invoice).ApplyToProposalLines.Count > 0)
            {
                return ((dynamic)invoice).ApplyToProposalLines[0].ProposalLineReference.Load(MyCompany).ParentTransactionReference.Guid.ToString();
            }
            else
            {
                return Guid.Empty.ToString();
            }
        }

        /// <summary>
        /// The checks follow the same order as GetOriginatorId, so the type names the same parent
        /// whose id that method returns. The result is null when neither kind of line is applied.
        /// </summary>
        protected override String GetOriginatorType(Object invoice)
        {
            if (((dynamic)invoice).ApplyToSalesOrderLines.Count > 0)
            {
                return typeof(SalesOrder).Name;
            }
            else if (((dynamic)invoice).ApplyToProposalLines.Count > 0)
            {
                return typeof(Proposal).Name;
            }
            else
            {
                return null;
            }
        }

        protected override String GetTaxAmounts(Object entity)
        {
            // Casting to dynamic makes the choice of GetTaxAmountsHelper overload happen at run
            // time, based on the entity's actual type.
            return GetTaxAmountsHelper((dynamic)entity);
        }

        protected override String GetStatus(Object entity)
        {
            // Only an exact zero counts as Paid. For example, an AmountDue of 0.01, or a negative
            // one, gives NotPaid.
            return ((dynamic)entity).AmountDue == 0 ? "Paid" : "NotPaid";
        }

        protected override decimal GetOutstandingBalance(Object entity)
        {
            return ((dynamic)entity).AmountDue;
        }

        protected override String GetDueDate(Object entity)
        {
            return ((dynamic)entity).DateDue.ToString(DATE_FORMAT_STRING);
        }

        #endregion
    }
}
