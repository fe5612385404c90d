// Stands in for the accounting program's SDK: accounts, customers, vendors and their contacts,
// budgets and sales tax codes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace Sage.Zenvato.API
{
    public enum AccountClassification
    {
        [Description("Cash")] Cash,
        [Description("Accounts Receivable")] AccountsReceivable,
        [Description("Inventory")] Inventory,
        [Description("Other Current Assets")] OtherCurrentAssets,
        [Description("Fixed Assets")] FixedAssets,
        [Description("Accumulated Depreciation")] AccumulatedDepreciation,
        [Description("Other Assets")] OtherAssets,
        [Description("Accounts Payable")] AccountsPayable,
        [Description("Other Current Liabilities")] OtherCurrentLiabilities,
        [Description("Long Term Liabilities")] LongTermLiabilities,
        [Description("Equity")] Equity,
        [Description("Income")] Revenue,
        [Description("Cost of Sales")] CostOfSales,
        [Description("Expenses")] Expense,
    }

    public class Account : Entity<Account>
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public AccountClassification Classification { get; set; }

        public bool IsInactive { get; set; }

        /// <summary>The dated amounts posted to the account; credits are negative.</summary>
        public List<AccountPosting> Postings { get; set; } = new List<AccountPosting>();

        /// <summary>The balance at the end of the given day.</summary>
        public decimal GetEndingBalance(DateTime date)
        {
            return Postings.Where(p => p.Date.Date <= date.Date).Sum(p => p.Amount);
        }

        /// <summary>The balance at the start of the given day.</summary>
        public decimal GetBeginningBalance(DateTime date)
        {
            return Postings.Where(p => p.Date.Date < date.Date).Sum(p => p.Amount);
        }
    }

    public class AccountPosting
    {
        public DateTime Date { get; set; }

        public decimal Amount { get; set; }
    }

    internal interface IContactOwner
    {
        ContactList Contacts { get; }
    }

    /// <summary>What customers and vendors share.</summary>
    public abstract class CustomerVendorBase<T> : Entity<T>, IContactOwner where T : CustomerVendorBase<T>
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string WebSiteURL { get; set; }

        public string Email { get; set; }

        public bool IsInactive { get; set; }

        public Terms Terms { get; set; } = new Terms();

        public PhoneNumberList PhoneNumbers { get; set; } = new PhoneNumberList();

        public ContactList Contacts { get; set; } = new ContactList();

        /// <summary>The sum of the open items; a vendor's is what the company owes it.</summary>
        [JsonIgnore]
        public decimal Balance
        {
            get { return Key == null ? 0 : BalanceSign * Company.OpenItems(OpenItemTypes, DateTime.MaxValue).Where(t => t.PartnerReference == Key).Sum(t => t.OpenAmount); }
        }

        internal abstract Type[] OpenItemTypes { get; }

        internal abstract int BalanceSign { get; }

        /// <summary>Drops contacts marked for deletion, keys new ones and stamps them all as saved.</summary>
        internal override void OnSaving()
        {
            Contacts.RemoveAll(c => c.IsMarkedForDeletion);
            foreach (var contact in Contacts)
            {
                contact.Key = contact.Key ?? EntityReference.Create<Contact>(Guid.NewGuid());
                contact.LastSavedAt = LastSavedAt;
            }
        }
    }

    public class Customer : CustomerVendorBase<Customer>
    {
        private static readonly Type[] ItemTypes = { typeof(SalesInvoice), typeof(CustomerCreditMemo), typeof(AdvanceReceipt), typeof(CustomerPayment) };

        public CustomerCreditStatus CreditStatus { get; set; }

        public decimal? AverageDaysToPayInvoices { get; set; }

        public Contact BillToContact { get; set; } = new Contact();

        internal override Type[] OpenItemTypes => ItemTypes;

        internal override int BalanceSign => 1;

        /// <summary>Per customer with open items on the date, the amounts in each receivables age bracket.</summary>
        public static Dictionary<EntityReference<Customer>, List<AgingData>> GetAllAgedReceivables(DateTime date)
        {
            return Company.Current.Age<Customer>(date, Company.Current.Defaults.Receivables.Ages, ItemTypes);
        }

        public static List<AgingData> GetTotalAgedReceivables(DateTime date)
        {
            return AgingData.Totals(GetAllAgedReceivables(date), Company.Current.Defaults.Receivables.Ages.Count);
        }
    }

    public class Vendor : CustomerVendorBase<Vendor>
    {
        private static readonly Type[] ItemTypes = { typeof(PurchaseInvoice), typeof(VendorCreditMemo), typeof(AdvancePayment), typeof(VendorReceipt) };

        public string PaymentMethod { get; set; }

        internal override Type[] OpenItemTypes => ItemTypes;

        internal override int BalanceSign => -1;

        /// <summary>Per vendor with open items on the date, the amounts in each payables age bracket (credits, so negative).</summary>
        public static Dictionary<EntityReference<Vendor>, List<AgingData>> GetAllAgedPayables(DateTime date)
        {
            return Company.Current.Age<Vendor>(date, Company.Current.Defaults.Payables.Ages, ItemTypes);
        }

        public static List<AgingData> GetTotalAgedPayables(DateTime date)
        {
            return AgingData.Totals(GetAllAgedPayables(date), Company.Current.Defaults.Payables.Ages.Count);
        }
    }

    public enum CustomerCreditStatus
    {
        eCreditStatusNoLimit,
        eCreditStatusNotifyOverLimit,
        eCreditStatusAlwaysNotify,
        eCreditStatusHoldOverLimit,
        eCreditStatusAlwaysHold,
    }

    public class Terms
    {
        public decimal CreditLimit { get; set; }
    }

    /// <summary>A contact of a customer or a vendor, saved with it.</summary>
    public class Contact
    {
        internal bool IsMarkedForDeletion;

        public EntityReference<Contact> Key { get; set; }

        public DateTime LastSavedAt { get; set; }

        public bool IsPrimaryContact { get; set; }

        public string Prefix { get; set; }

        public string FirstName { get; set; }

        public string MiddleInitial { get; set; }

        public string LastName { get; set; }

        public string Suffix { get; set; }

        public string Title { get; set; }

        public string CompanyName { get; set; }

        public string Email { get; set; }

        public Address Address { get; set; } = new Address();

        public PhoneNumberList PhoneNumbers { get; set; } = new PhoneNumberList();

        /// <summary>The contact is removed when its customer or vendor is next saved.</summary>
        public void MarkForDeletion()
        {
            IsMarkedForDeletion = true;
        }
    }

    public class ContactList : List<Contact>
    {
        /// <summary>The contact with this key, or null.</summary>
        public Contact GetItemByKey(EntityReference<Contact> key)
        {
            return this.FirstOrDefault(c => c.Key == key);
        }
    }

    public class Address
    {
        public string Name { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }
    }

    public class PhoneNumber
    {
        public string Number { get; set; }
    }

    /// <summary>Phone numbers; reading an index past the end adds empty numbers up to it.</summary>
    public class PhoneNumberList : List<PhoneNumber>
    {
        public new PhoneNumber this[int index]
        {
            get
            {
                while (Count <= index)
                {
                    Add(new PhoneNumber());
                }
                return base[index];
            }
        }
    }

    public class Budget : Entity<Budget>
    {
        public string ID { get; set; }

        public string Description { get; set; }

        /// <summary>The budgeted amounts, each for one account and date.</summary>
        public List<BudgetAmount> Entries { get; set; } = new List<BudgetAmount>();

        /// <summary>One amount: the account's budget dated from "from" to "to", inclusive.</summary>
        public List<BudgetAmount> Amounts(EntityReference<Account> accountKey, DateTime from, DateTime to)
        {
            var total = Entries.Where(e => e.AccountReference == accountKey && e.Date.Date >= from.Date && e.Date.Date <= to.Date).Sum(e => e.Value);
            return new List<BudgetAmount> { new BudgetAmount { AccountReference = accountKey, Date = from, Value = total } };
        }
    }

    public class BudgetAmount
    {
        public EntityReference<Account> AccountReference { get; set; }

        public DateTime Date { get; set; }

        public decimal Value { get; set; }
    }

    public class SalesTaxCode : Entity<SalesTaxCode>
    {
        public string ID { get; set; }

        public string Description { get; set; }
    }
}
