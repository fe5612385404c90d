// Stands in for the accounting program's SDK: the entity base classes and the entity lists that
// the factories hand out, loaded with the filters and sorts of a LoadModifiers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sage.Zenvato.API.Collections.Generic;

namespace Sage.Zenvato.API
{
    public abstract class Entity
    {
        internal Company Company;

        /// <summary>Set to the current time by each Save.</summary>
        public DateTime LastSavedAt { get; set; }

        internal abstract Guid KeyGuid { get; set; }

        /// <summary>Stores the entity in its company, giving a new entity its key.</summary>
        public void Save()
        {
            Company.Save(this);
        }

        public void Delete()
        {
            Company.Delete(this);
        }

        internal virtual void Attach(Company company)
        {
            Company = company;
        }

        internal virtual void OnSaving()
        {
        }
    }

    public abstract class Entity<T> : Entity where T : Entity<T>
    {
        public EntityReference<T> Key { get; set; }

        internal override Guid KeyGuid
        {
            get { return Key?.Guid ?? Guid.Empty; }
            set { Key = EntityReference.Create<T>(value); }
        }
    }

    /// <summary>A list that is empty until loaded; Load replaces its contents.</summary>
    public class EntityList<T> : IEnumerable<T> where T : Entity
    {
        internal Company Company;
        private List<T> items = new List<T>();

        public int Count => items.Count;

        public void Load()
        {
            Load(null);
        }

        public void Load(LoadModifiers loadModifiers)
        {
            items = Company.Query(typeof(T), loadModifiers).Cast<T>().ToList();
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class AccountList : EntityList<Account> { }
    public class CustomerList : EntityList<Customer> { }
    public class VendorList : EntityList<Vendor> { }
    public class BudgetList : EntityList<Budget> { }
    public class SalesTaxCodeList : EntityList<SalesTaxCode> { }
    public class SalesInvoiceList : EntityList<SalesInvoice> { }
    public class ReceiptList : EntityList<Receipt> { }
    public class AdvanceReceiptList : EntityList<AdvanceReceipt> { }
    public class CustomerCreditMemoList : EntityList<CustomerCreditMemo> { }
    public class CustomerPaymentList : EntityList<CustomerPayment> { }
    public class PurchaseInvoiceList : EntityList<PurchaseInvoice> { }
    public class PaymentList : EntityList<Payment> { }
    public class AdvancePaymentList : EntityList<AdvancePayment> { }
    public class VendorCreditMemoList : EntityList<VendorCreditMemo> { }
    public class VendorReceiptList : EntityList<VendorReceipt> { }
}
