/*
 * Maps an API customer or vendor record onto one flat view whose JSON names use dotted paths such
 * as "financial.balance". Both record types pass through one dynamic Initialize step after their
 * constructor sets the credit position, while the parameterless constructor builds a placeholder
 * supplier instead. Several properties return fixed values rather than source data.
 */
using Newtonsoft.Json;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    public class CustomerSupplierView
    {
        public const string SUPPLIER_DOES_NOT_EXIST_GUID = "NO-SUPPLIER";
        public const string SUPPLIER_DOES_NOT_EXIST_NAME = "Misc Expense";

        /// <summary>
        /// Z is not a custom format specifier, so it is copied literally: a time of 13:05 ends as
        /// "13:05:00Z".
        /// </summary>
        protected const string DATE_FORMAT_STRING = "yyyy-MM-dd HH:mm:ssZ";
        [JsonProperty("id")]
        public string Id { get; private set; }
        [JsonProperty("lastModified")]
        public string LastModified { get; private set; }

        [JsonProperty("code")]
        public string Code { get; private set; }
        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("financial.balance")]
        [Sensitive]
        public decimal Balance { get; private set; }
        [JsonProperty("financial.currency")]
        public string Currency => "USD";
        [JsonProperty("financial.creditLimit")]
        [Sensitive]
        public string CreditLimit { get; private set; }
        [JsonProperty("financial.promisedPayments")]
        public decimal PromisedPayments => 0;
        [JsonProperty("financial.averageDaysToPay")]
        public decimal AverageDaysToPay { get; private set; }

        [JsonProperty("social.website")]
        public string Website { get; private set; }
        [JsonProperty("social.twitter")]
        public string Twitter => null;
        [JsonProperty("social.facebook")]
        public string Facebook => null;
        [JsonProperty("social.linkedIn")]
        public string LinkedIn => null;

        [JsonProperty("status.active")]
        public string Active { get; private set; }
        [JsonProperty("status.accountStatusId")]
        public string AccountStatusId => string.Empty;
        [JsonProperty("status.creditPosition")]
        [Sensitive]
        public string CreditPosition { get; private set; }
        [JsonProperty("extension")]
        public object Extension { get; private set; }

        #region Constructors
        public CustomerSupplierView(Sage.Zenvato.API.Customer customer)
        {
            CreditPosition = CustomerCreditStatuses.GetCreditPosition(customer.CreditStatus);
            // A null average becomes 0, and fractions round up, so 12.1 days gives 13.
            AverageDaysToPay = Math.Ceiling(customer.AverageDaysToPayInvoices ?? 0);
            Initialize(customer);
        }

        public CustomerSupplierView(Sage.Zenvato.API.Vendor vendor)
        {
            // Vendors get a fixed credit position, and their AverageDaysToPay stays at its default
            // of 0.
            CreditPosition = "N/A";
            Initialize(vendor);
        }
        public CustomerSupplierView()
        {
            // Only the identity, names and timestamp are set, so Balance stays 0 and CreditLimit,
            // Active and Website stay null.
            CreateEmptySupplier();
        }
        #endregion

        private void CreateEmptySupplier()
        {
            Id = SUPPLIER_DOES_NOT_EXIST_GUID;
            Code = SUPPLIER_DOES_NOT_EXIST_NAME;
            Description = SUPPLIER_DOES_NOT_EXIST_NAME;
            LastModified = DateTime.UtcNow.ToString(DATE_FORMAT_STRING);
        }
        /// <summary>
        /// Members are bound at runtime, so this works for both Customer and Vendor as long as each
        /// exposes these names; a missing member throws when its line runs.
        /// </summary>
        private void Initialize(dynamic myEntity)
        {
            Id = myEntity.Key.Guid.ToString();
            LastModified = myEntity.LastSavedAt.ToString(DATE_FORMAT_STRING);
            Code = myEntity.ID;
            Description = myEntity.Name;
            Balance = myEntity.Balance;
            CreditLimit = myEntity.Terms.CreditLimit.ToString();
            // The inverted flag is stored as text, "True" or "False".
            Active = (!myEntity.IsInactive).ToString();

            Website = ContactHelper.GetWebSiteURL(myEntity);
        }
    }
}
