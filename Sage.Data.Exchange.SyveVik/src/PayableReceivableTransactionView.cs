/*
 * Flattens one receivable (sales invoice, advance receipt, customer payment, customer credit memo)
 * or payable (purchase invoice, advance payment, vendor receipt, vendor credit memo) transaction
 * into a single JSON record. Each typed constructor sets Id, builds the matching type-specific
 * view, and passes it to ReceivableHelper or PayableHelper, which load the customer or vendor and
 * call Initialize to copy the view's fields. Some constructors then flip signs on the copied
 * amounts, so that step must follow Initialize. The constructor taking only an int produces a
 * deletion marker instead.
 */
using System;
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class PayableReceivableTransactionView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }
        [JsonProperty("code")]
        public string Code { get; private set; }
        /// <summary>
        /// Schema, ExtensionProperties and Currency are fixed getters with no setters, so every
        /// record serializes an empty schema, null extension properties and "USD" regardless of the
        /// source transaction.
        /// </summary>
        [JsonProperty("schema")]
        public string Schema { get { return string.Empty; } }
        [JsonProperty("extensionProperties")]
        public object ExtensionProperties { get { return null; } }
        [JsonProperty("reference")]
        public string Reference { get; private set; }
        [JsonProperty("linkType")]
        public string LinkType { get; private set; }
        [JsonProperty("linkId")]
        public string LinkId { get; private set; }
        [JsonProperty("accountId")]
        public string AccountId { get; private set; }
        [JsonProperty("divisionId")]
        public string DivisionId { get; private set; }
        [JsonProperty("projectId")]
        public string ProjectId { get; private set; }
        [JsonProperty("costId")]
        public string CostId { get; private set; }
        [JsonProperty("description")]
        public string Description { get; private set; }
        [JsonProperty("date")]
        public string Date { get; private set; }
        [JsonProperty("currency")]
        public string Currency { get { return "USD"; } }
        [JsonProperty("type")]
        public string Type { get; private set; }
        [JsonProperty("netAmount")]
        public decimal NetAmount { get; private set; }
        [JsonProperty("taxAmounts")]
        public string TaxAmounts { get; private set; }
        [JsonProperty("outstandingBalance")]
        public decimal OutstandingBalance { get; private set; }
        [JsonProperty("lastPaymentDate")]
        public string LastPaymentDate { get; private set; }
        [JsonProperty("originatorType")]
        public string OriginatorType { get; private set; }
        [JsonProperty("originatorId")]
        public string OriginatorId { get; private set; }
        [JsonProperty("overdueDays")]
        public int OverDueDays { get; private set; }
        [JsonProperty("status")]
        public string Status { get; private set; }
        [JsonProperty("dueDate")]
        public string DueDate { get; private set; }
        [JsonProperty("isDeleted")]
        public string IsDeleted { get; private set; }

        /// <summary>
        /// Id comes from the caller's counter rather than the invoice, so a count of 7 yields Id
        /// "7" and uniqueness depends on the caller.
        /// </summary>
        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.SalesInvoice myInvoice, int transactionCount)
        {
            Id = transactionCount.ToString();
            var InvoiceView = new SalesInvoiceView(myInvoice, company);
            ReceivableHelper(company, InvoiceView, myInvoice);
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.AdvanceReceipt myReceipt, int transactionCount)
        {
            Id = transactionCount.ToString();
            var ReceiptView = new AdvanceReceiptView(myReceipt);
            ReceivableHelper(company, ReceiptView, myReceipt);
            // Initialize copies the view's amount unchanged, so negation must come after it: a
            // view NetAmount of 150 becomes -150 here.
            NetAmount = NetAmount * -1;
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.VendorReceipt myReceipt, int transactionCount)
        {
            Id = transactionCount.ToString();
            var ReceiptView = new VendorReceiptView(myReceipt);
            PayableHelper(company, ReceiptView, myReceipt);
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.CustomerCreditMemo myCreditMemo, int transactionCount)
        {
            Id = transactionCount.ToString();
            var CreditMemoView = new CustomerCreditMemoView(company, myCreditMemo);
            ReceivableHelper(company, CreditMemoView, myCreditMemo);
            NetAmount = NetAmount * -1;
            // When the view has no tax text, TaxAmounts keeps whatever Initialize copied and is
            // not inverted.
            if (!string.IsNullOrEmpty(CreditMemoView.TaxAmounts))
            {
                // Invert same
                var taxAmountsSerializer = new TaxAmountsSerializer(CreditMemoView.TaxAmounts);
                // The tax text is parsed, its Amount negated and then serialized again, so an
                // Amount of 12.50 is written back as -12.50.
                taxAmountsSerializer.Amount = taxAmountsSerializer.Amount * -1;
                TaxAmounts = taxAmountsSerializer.Serialize();
            }
            // Customer credit memos also have their outstanding balance inverted, e.g. 40 becomes
            // -40; the other negating constructors leave it as copied.
            OutstandingBalance = OutstandingBalance * -1;
        }

        /// <summary>
        /// Both parameters are dynamic, so CustomerReference is resolved at run time and a
        /// transaction type without it fails only when this runs.
        /// </summary>
        private void ReceivableHelper(Zenvato.API.Company company, dynamic receivableTypeView, dynamic transaction)
        {
            // The loaded customer is used only for its ID, which Initialize stores as Code.
            Zenvato.API.Customer customer = company.Factories.CustomerFactory.Load(transaction.CustomerReference);
            Initialize(customer, receivableTypeView, transaction);
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.PurchaseInvoice myInvoice, int transactionCount)
        {
            Id = transactionCount.ToString();
            var InvoiceView = new PurchaseInvoiceView(myInvoice, company);
            PayableHelper(company, InvoiceView, myInvoice);
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.AdvancePayment myPayment, int transactionCount)
        {
            Id = transactionCount.ToString();
            var PaymentView = new AdvancePaymentView(myPayment);
            PayableHelper(company, PaymentView, myPayment);
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.CustomerPayment myPayment, int transactionCount)
        {
            Id = transactionCount.ToString();
            var PaymentView = new CustomerPaymentView(myPayment);
            ReceivableHelper(company, PaymentView, myPayment);
            NetAmount = NetAmount * -1;
        }

        public PayableReceivableTransactionView(Zenvato.API.Company company, Zenvato.API.VendorCreditMemo myCreditMemo, int transactionCount)
        {
            Id = transactionCount.ToString();
            var CreditMemoView = new SupplierCreditMemoView(company, myCreditMemo);
            PayableHelper(company, CreditMemoView, myCreditMemo);
            // Only NetAmount is inverted for vendor credit memos; tax amounts and outstanding
            // balance keep the signs the view produced.
            NetAmount = NetAmount * -1;
        }

        private void PayableHelper(Zenvato.API.Company company, dynamic PayableTypeView, dynamic transaction)
        {
            // Mirrors ReceivableHelper but resolves the counterparty through VendorReference and
            // the vendor factory.
            Zenvato.API.Vendor vendor = company.Factories.VendorFactory.Load(transaction.VendorReference);
            Initialize(vendor, PayableTypeView, transaction);
        }

        /// <summary>
        /// Builds a deletion record: besides Id and IsDeleted, strings stay null and the numeric
        /// fields stay zero.
        /// </summary>
        public PayableReceivableTransactionView(int transactionId)
        {
            Id = transactionId.ToString();
            IsDeleted = Boolean.TrueString;
        }

        /// <summary>
        /// Every member read here is bound at run time, so each view type must expose all these
        /// names; a missing one throws when the record is built.
        /// </summary>
        private void Initialize(dynamic customerVendor, dynamic transactionView, dynamic transaction)
        {
            // Code holds the counterparty's ID, not an identifier of the transaction itself.
            Code = customerVendor.ID;
            LinkType = transactionView.LinkType;
            LinkId = transactionView.LinkId;
            AccountId = transactionView.AccountId;
            DivisionId = transactionView.DivisionId;
            ProjectId = transactionView.ProjectId;
            CostId = transactionView.CostId;
            Reference = transactionView.ReferenceNumber;
            Description = transactionView.Description;
            Date = transactionView.Date;
            Type = transactionView.TrxType;
            NetAmount = transactionView.NetAmount;
            TaxAmounts = transactionView.TaxAmounts;
            // The view's member is spelled OutStandingBalance, and the dynamic lookup relies on
            // that exact name.
            OutstandingBalance = transactionView.OutStandingBalance;
            LastPaymentDate = transactionView.LastPaymentDate;
            OriginatorType = transactionView.OriginatorType;
            OriginatorId = transactionView.OriginatorId;
            // The age is measured against the clock at construction, so the same transaction built
            // on a later day gets a larger OverDueDays.
            OverDueDays = transaction.AgeOnDate(DateTime.Now);
            Status = transactionView.Status;
            DueDate = transactionView.DueDate;
            // IsDeleted is text, not a bool: "False" here and "True" in the deletion constructor.
            IsDeleted = Boolean.FalseString;
        }
    }
}
