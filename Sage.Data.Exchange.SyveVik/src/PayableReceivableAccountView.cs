/*
 * Builds aged payable or receivable rows for export. A row covers one customer, one vendor, or an
 * "Other" bucket, or it marks an Id as deleted. Each row's balance is the sum of all its aging
 * buckets, and its overdue amount is the bucket at the chosen category. Vendor rows and payable
 * "Other" rows are sign-flipped after the totals are computed, so payables have the opposite sign
 * to receivables.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Entities.Collections;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    public class PayableReceivableAccountView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("Period")]
        public string Period { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("overdueDescription")]
        public string OverdueDescription { get; private set; }

        [JsonProperty("code")]
        public string Code { get; private set; }

        [JsonProperty("creditLimit")]
        public string CreditLimit { get; private set; }

        [JsonProperty("balance")]
        public decimal Balance { get; private set; }

        [JsonProperty("overdue")]
        public decimal FinancialOverdue { get; private set; }

        [JsonProperty("currency")]
        public string Currency { get { return "USD"; } }

        [JsonProperty("parentAccountId")]
        public string ParentAccountId { get { return string.Empty; } }

        [JsonProperty("schema")]
        public string Schema { get { return string.Empty; } }

        [JsonProperty("extensionProperties")]
        public object ExtensionProperties { get { return null; } }

        [JsonProperty("isDeleted")]
        public string IsDeleted { get; private set; }

        /// <summary>
        /// Customer row. overDueCategory must be a valid index into both agingDefaults and
        /// agingData.
        /// </summary>
        public PayableReceivableAccountView(Customer customer, AgeDefinitionCollection agingDefaults, int overDueCategory, List<decimal> agingData, int transactionCount)
        {
            Id = transactionCount.ToString();
            CustomerSupplierView customerVendor = new CustomerSupplierView(customer);
            OverdueDescription = agingDefaults[overDueCategory].Label;
            Description = customer.Name;
            Initialize(customerVendor, overDueCategory, agingData);
        }

        /// <summary>
        /// Catch-all "Other" row with an empty credit limit and a caller-supplied label. It is
        /// negated only for payables.
        /// </summary>
        public PayableReceivableAccountView(CommonDeleteRowsTransactionType transactionType, string label, int overDueCategory, decimal[] agingData, int transactionCount)
        {
            Id = transactionCount.ToString();
            OverdueDescription = label;
            Initialize("Other", overDueCategory, string.Empty, agingData);
            if (transactionType == CommonDeleteRowsTransactionType.PayableAccount)
            {
                Balance = -Balance;
                FinancialOverdue = -FinancialOverdue;
            }
        }

        /// <summary>
        /// Marks the row with this Id as deleted, leaving all other fields unset.
        /// </summary>
        public PayableReceivableAccountView(int transactionId)
        {
            Id = transactionId.ToString();
            IsDeleted = true.ToString();
        }

        public PayableReceivableAccountView(Vendor vendor, AgeDefinitionCollection agingDefaults, int overDueCategory, List<decimal> agingData, int transactionCount)
        {
            Id = transactionCount.ToString();
            CustomerSupplierView customerVendor = new CustomerSupplierView(vendor);
            Description = vendor.Name;
            OverdueDescription = agingDefaults[overDueCategory].Label;
            Initialize(customerVendor, overDueCategory, agingData);
            // The negation must follow Initialize, because Initialize is what computes the totals.
            Balance = -Balance;
            FinancialOverdue = -FinancialOverdue;
        }

        /// <summary>
        /// A credit limit that does not parse is treated as 0, because TryParse sets the out value
        /// to zero on failure. The value is passed on as decimal text.
        /// </summary>
        private void Initialize(CustomerSupplierView customerVendor, int overDueCategory, List<decimal> agingData)
        {
            decimal creditLimit = 0.0M;
            decimal.TryParse(customerVendor.CreditLimit, out creditLimit);
            Initialize(customerVendor.Code, overDueCategory, creditLimit.ToString(), agingData.ToArray());
        }

        /// <summary>
        /// Balance adds onto its current value, so this must run only once per instance. For
        /// example, buckets [100, 50, 25] with category 1 give Balance 175, FinancialOverdue 50 and
        /// Period "Over1".
        /// </summary>
        private void Initialize(string code, int overDueCategory, string creditLimit, decimal[] agingData)
        {
            Code = code;
            Period = "Over" + overDueCategory;
            CreditLimit = creditLimit;
            foreach (decimal amount in agingData)
            {
                Balance += amount;
            }
            FinancialOverdue = agingData[overDueCategory];
            IsDeleted = false.ToString();
        }
    }
}
