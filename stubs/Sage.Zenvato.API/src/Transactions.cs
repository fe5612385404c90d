// Stands in for the accounting program's SDK: transactions and their lines. Amounts in the data
// files are positive; the open amount of an item takes its sign from the item's type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Sage.Zenvato.API
{
    public abstract class Transaction : Entity
    {
        public DateTime Date { get; set; }

        public string ReferenceNumber { get; set; }

        public EntityReference<Account> AccountReference { get; set; } = new EntityReference<Account>();

        public decimal Amount { get; set; }

        /// <summary>Days past the due date (past the date when there is none) on the given date.</summary>
        public int AgeOnDate(DateTime date)
        {
            return Math.Max(0, (date.Date - DueDate.Date).Days);
        }

        internal virtual DateTime DueDate => Date;

        /// <summary>What the item still adds to the customer's or vendor's balance, debits positive.</summary>
        internal virtual decimal OpenAmount => 0;

        internal abstract EntityReference PartnerReference { get; }

        internal IEnumerable<TransactionLine> AllLines()
        {
            return GetType().GetProperties().Where(p => p.PropertyType == typeof(List<TransactionLine>))
                .SelectMany(p => (List<TransactionLine>)p.GetValue(this));
        }

        internal override void Attach(Company company)
        {
            base.Attach(company);
            foreach (var line in AllLines())
            {
                line.ParentTransactionReference = new EntityReference { Guid = KeyGuid };
            }
        }
    }

    public abstract class Transaction<T> : Transaction where T : Transaction<T>
    {
        public EntityReference<T> Key { get; set; }

        internal override Guid KeyGuid
        {
            get { return Key?.Guid ?? Guid.Empty; }
            set { Key = EntityReference.Create<T>(value); }
        }
    }

    public abstract class CustomerTransaction<T> : Transaction<T> where T : Transaction<T>
    {
        public EntityReference<Customer> CustomerReference { get; set; } = new EntityReference<Customer>();

        internal override EntityReference PartnerReference => CustomerReference;
    }

    public abstract class VendorTransaction<T> : Transaction<T> where T : Transaction<T>
    {
        public EntityReference<Vendor> VendorReference { get; set; } = new EntityReference<Vendor>();

        internal override EntityReference PartnerReference => VendorReference;
    }

    public class TransactionLine
    {
        public EntityReference Key { get; set; }

        public string Description { get; set; }

        public decimal Amount { get; set; }

        public EntityReference<Account> AccountReference { get; set; }

        public InvoiceReference InvoiceReference { get; set; }

        public LineReference<SalesOrder> SalesOrderLineReference { get; set; }

        public LineReference<Proposal> ProposalLineReference { get; set; }

        public LineReference<SalesInvoice> SalesInvoiceLineReference { get; set; }

        public LineReference<PurchaseOrder> PurchaseOrderLineReference { get; set; }

        public LineReference<PurchaseInvoice> PurchaseInvoiceLineReference { get; set; }

        [JsonIgnore]
        public EntityReference ParentTransactionReference { get; internal set; }
    }

    public class SalesOrder : CustomerTransaction<SalesOrder>
    {
    }

    public class Proposal : CustomerTransaction<Proposal>
    {
    }

    /// <summary>What sales invoices and customer credit memos share.</summary>
    public abstract class CustomerDocument<T> : CustomerTransaction<T> where T : Transaction<T>
    {
        public decimal SalesTaxAmount { get; set; }
        public EntityReference<SalesTaxCode> SalesTaxCodeReference { get; set; } = new EntityReference<SalesTaxCode>();
        public decimal AmountDue { get; set; }
        public DateTime DateDue { get; set; }
        public List<TransactionLine> ApplyToSalesLines { get; set; } = new List<TransactionLine>();
        internal override DateTime DueDate => DateDue;
    }

    public class SalesInvoice : CustomerDocument<SalesInvoice>
    {
        public List<TransactionLine> ApplyToSalesOrderLines { get; set; } = new List<TransactionLine>();
        public List<TransactionLine> ApplyToProposalLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => AmountDue;
    }

    public class CustomerCreditMemo : CustomerDocument<CustomerCreditMemo>
    {
        public string InternalNote { get; set; }
        public List<TransactionLine> ApplyToInvoiceLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => -AmountDue;
    }

    public class Receipt : CustomerTransaction<Receipt>
    {
        public decimal SalesTaxAmount { get; set; }
        public EntityReference<SalesTaxCode> SalesTaxCodeReference { get; set; } = new EntityReference<SalesTaxCode>();
        public List<TransactionLine> ApplyToInvoiceLines { get; set; } = new List<TransactionLine>();
        public List<TransactionLine> ApplyToSalesLines { get; set; } = new List<TransactionLine>();
    }

    public class AdvanceReceipt : CustomerTransaction<AdvanceReceipt>
    {
        public decimal AmountRemaining { get; set; }
        public List<TransactionLine> AdvanceReceiptLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => -AmountRemaining;
    }

    /// <summary>A payment to a customer (a refund).</summary>
    public class CustomerPayment : CustomerTransaction<CustomerPayment>
    {
        public decimal AmountRemaining { get; set; }
        public List<TransactionLine> CustomerPaymentLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => AmountRemaining;
    }

    public class PurchaseOrder : VendorTransaction<PurchaseOrder>
    {
    }

    /// <summary>What purchase invoices and vendor credit memos share.</summary>
    public abstract class VendorDocument<T> : VendorTransaction<T> where T : Transaction<T>
    {
        public decimal AmountDue { get; set; }
        public DateTime DateDue { get; set; }
        public List<TransactionLine> ApplyToPurchasesLines { get; set; } = new List<TransactionLine>();
        internal override DateTime DueDate => DateDue;
    }

    public class PurchaseInvoice : VendorDocument<PurchaseInvoice>
    {
        public List<TransactionLine> ApplyToOrderLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => -AmountDue;
    }

    public class VendorCreditMemo : VendorDocument<VendorCreditMemo>
    {
        public string InternalNote { get; set; }
        public List<TransactionLine> ApplyToInvoiceLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => AmountDue;
    }

    public class Payment : VendorTransaction<Payment>
    {
        public string Memo { get; set; }
        public string PaymentMethod { get; set; }
        public Address MainAddress { get; set; } = new Address();
        public List<TransactionLine> ApplyToInvoiceLines { get; set; } = new List<TransactionLine>();
        public List<TransactionLine> ExpenseLines { get; set; } = new List<TransactionLine>();

        [JsonIgnore]
        public AttachmentCollection Attachments => new AttachmentCollection(this);

        public TransactionLine AddExpenseLine()
        {
            var line = new TransactionLine { Key = new EntityReference { Guid = Guid.NewGuid() } };
            ExpenseLines.Add(line);
            return line;
        }

        /// <summary>A payment with lines pays their total.</summary>
        internal override void OnSaving()
        {
            if (AllLines().Any())
            {
                Amount = AllLines().Sum(l => l.Amount);
            }
        }
    }

    public class AdvancePayment : VendorTransaction<AdvancePayment>
    {
        public decimal AmountRemaining { get; set; }
        public List<TransactionLine> AdvancePaymentLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => AmountRemaining;
    }

    /// <summary>A receipt from a vendor (a refund).</summary>
    public class VendorReceipt : VendorTransaction<VendorReceipt>
    {
        public decimal AmountRemaining { get; set; }
        public List<TransactionLine> VendorReceiptLines { get; set; } = new List<TransactionLine>();
        internal override decimal OpenAmount => -AmountRemaining;
    }

    /// <summary>Files attached to a saved transaction, copied into Attachments/&lt;key&gt;/ in the company folder.</summary>
    public class AttachmentCollection
    {
        private readonly Transaction owner;

        internal AttachmentCollection(Transaction owner)
        {
            this.owner = owner;
        }

        public void Add(string filePath)
        {
            var folder = Path.Combine(owner.Company.CompanyIdentifier.Path, "Attachments", owner.KeyGuid.ToString());
            Directory.CreateDirectory(folder);
            File.Copy(filePath, Path.Combine(folder, Path.GetFileName(filePath)), true);
        }
    }
}
