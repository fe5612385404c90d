using System;
using Newtonsoft.Json;
using PAW = Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    public abstract class TransactionView
    {
        protected const string DATE_FORMAT_STRING = "yyyy-MM-dd HH:mm:ssZ";

        protected virtual string GetDueDate(dynamic entity)
        {
            return null;
        }

        /// <summary>
        /// Get the description of a transaction
        /// </summary>
        /// <param name="entity">transaction entity</param>
        /// <returns>Description string</returns>
        protected virtual string GetDescription(dynamic entity)
        {
            return null;
        }

        /// <summary>
        /// Get the outstanding balance
        /// </summary>
        /// <param name="entity">the transaction entity</param>
        protected virtual decimal GetOutstandingBalance(dynamic entity)
        {
            return decimal.Zero;
        }

        protected virtual string GetLastPaymentDate(dynamic entity)
        {
            return null;
        }

        protected virtual string GetOriginatorId(dynamic entity)
        {
            return Guid.Empty.ToString();
        }

        protected virtual string GetOriginatorType(dynamic entity)
        {
            return null;
        }

        /// <summary>
        /// get the net amount of money
        /// </summary>
        /// <param name="entity">transaction line item entity</param>
        protected virtual decimal GetNetAmount(dynamic entity)
        {
            return entity.Amount;
        }

        protected virtual string GetTaxAmounts(dynamic entity)
        {
            return null;
        }

        protected virtual string GetStatus(dynamic entity)
        {
            return null;
        }

        /// <summary>
        /// get the type of transaction... investment types invoice, deposit, withdraw, debit receive, debit pay, etc..
        /// </summary>
        /// <param name="entity">transaction entity</param>
        /// <returns>TrxType string</returns>
        protected abstract string GetTransactionType(dynamic entity);

        protected PAW.Company MyCompany;

        private const string CUSTOMER_TYPE_STRING = "customer";
        private const string SUPPLIER_TYPE_STRING = "supplier";

        public enum LinkTypeEnum
        {
            Customer,
            Supplier
        }

        protected abstract LinkTypeEnum GetTrxLinkType();

        public TransactionView(dynamic trx, PAW.Company myCompany = null)
        {
            this.MyCompany = myCompany;

            Initialize(trx);
        }

        private void Initialize(dynamic trx)
        {
            Id = trx.Key.Guid.ToString();

            if (trx.LastSavedAt != null)
            {
                LastModified = trx.LastSavedAt.ToString(DATE_FORMAT_STRING);
            }

            switch(GetTrxLinkType())
            {
                case LinkTypeEnum.Customer:
                    LinkType = CUSTOMER_TYPE_STRING;
                    LinkId = trx.CustomerReference.Guid.ToString();
                    break;
                case LinkTypeEnum.Supplier:
                    LinkType = SUPPLIER_TYPE_STRING;
                    LinkId = trx.VendorReference.Guid.ToString();
                    break;
            }

            if (trx.Date != null)
            {
                Date = trx.Date.ToString(DATE_FORMAT_STRING);
            }

            ReferenceNumber = trx.ReferenceNumber;

            TrxType = GetTransactionType(trx);

            DueDate = GetDueDate(trx);

            Description = GetDescription(trx);

            OutStandingBalance = GetOutstandingBalance(trx);

            LastPaymentDate = GetLastPaymentDate(trx);

            OriginatorType = GetOriginatorType(trx);

            OriginatorId = GetOriginatorId(trx);

            AccountId = trx.AccountReference.Guid.ToString();

            NetAmount = GetNetAmount(trx);

            TaxAmounts = GetTaxAmounts(trx);

            Status = GetStatus(trx);
        }

        /// <summary>
        /// get the unique id of the transaction
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("lastModified")]
        public string LastModified { get; private set; }

        [JsonProperty("linkId")]
        public string LinkId { get; private set; }

        /// <summary>
        /// get the link type of the transaction, i.e. refers to a transaction related to either a customer or supplier
        /// </summary>
        [JsonProperty("linkType")]
        public string LinkType { get; private set; }

        /// <summary>
        /// get the date of transaction
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; private set; }

        /// <summary>
        /// get a transaction reference number
        /// </summary>
        [JsonProperty("reference")]
        public string ReferenceNumber { get; private set; }

        /// <summary>
        /// get the currency used by the account
        /// </summary>
        [JsonProperty("currency")]
        public string Currency
        {
            get
            {
                return "USD";
            }
        }

        /// <summary>
        /// get the type of transaction, i.e. deposit, withdraw, invoice, customer payment, supplier payment, et al
        /// </summary>
        [JsonProperty("type")]
        public string TrxType { get; private set; }

        /// <summary>
        /// get the due date
        /// </summary>
        [JsonProperty("dueDate")]
        public string DueDate { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }


        /// <summary>
        /// return the outstanding balance
        /// </summary>
        [JsonProperty("outstandingBalance")]
        public decimal OutStandingBalance { get; private set; }

        [JsonProperty("lastPaymentDate")]
        public string LastPaymentDate { get; private set; }

        /// <summary>
        /// Type of initiator of the transaction: user, account, system...
        /// </summary>
        [JsonProperty("originatorType")]
        public string OriginatorType { get; private set; }

        /// <summary>
        /// Guid although this may be a reference to the type of Originator
        /// </summary>
        [JsonProperty("originatorId")]
        public string OriginatorId { get; private set; }

        [JsonProperty("accountId")]
        public string AccountId { get; private set; }

        [JsonProperty("netAmount")]
        public decimal NetAmount { get; private set; }

        [JsonProperty("taxAmounts")]
        public string TaxAmounts { get; private set; }

        [JsonProperty("status")]
        public string Status { get; private set; }

        /// <summary>
        /// get the free form text extension field... more or less what you want it to mean
        /// </summary>
        [JsonProperty("extension")]
        public string Extension { get; private set; }

        [JsonProperty("divisionId")]
        public string DivisionId { get; private set; }

        [JsonProperty("projectId")]
        public string ProjectId { get; private set; }

        [JsonProperty("costId")]
        public string CostId
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Get the json serialized tax amounts
        /// </summary>
        /// <param name="entity">transaction line item entity</param>
        /// <returns>tax amounts</returns>
        protected string GetTaxAmountsHelper(dynamic entity)
        {
            TaxAmountsSerializer taxSerializer = new TaxAmountsSerializer(entity.SalesTaxCodeReference.Guid.ToString(), entity.SalesTaxAmount);

            return taxSerializer.Serialize();
        }
    }
}
