// Stands in for the accounting program's SDK: the factories that list, load and create entities.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Zenvato.API.Factories
{
    public class CompanyFactories
    {
        private readonly Company company;

        internal CompanyFactories(Company company)
        {
            this.company = company;
        }

        public Factory<Account, AccountList> AccountFactory => new Factory<Account, AccountList>(company);
        public Factory<Customer, CustomerList> CustomerFactory => new Factory<Customer, CustomerList>(company);
        public Factory<Vendor, VendorList> VendorFactory => new Factory<Vendor, VendorList>(company);
        public Factory<Budget, BudgetList> BudgetFactory => new Factory<Budget, BudgetList>(company);
        public Factory<SalesTaxCode, SalesTaxCodeList> SalesTaxCodeFactory => new Factory<SalesTaxCode, SalesTaxCodeList>(company);
        public ContactFactory ContactFactory => new ContactFactory(company);
        public Factory<SalesInvoice, SalesInvoiceList> SalesInvoiceFactory => new Factory<SalesInvoice, SalesInvoiceList>(company);
        public Factory<Receipt, ReceiptList> ReceiptFactory => new Factory<Receipt, ReceiptList>(company);
        public Factory<AdvanceReceipt, AdvanceReceiptList> AdvanceReceiptFactory => new Factory<AdvanceReceipt, AdvanceReceiptList>(company);
        public Factory<CustomerCreditMemo, CustomerCreditMemoList> CustomerCreditMemoFactory => new Factory<CustomerCreditMemo, CustomerCreditMemoList>(company);
        public Factory<CustomerPayment, CustomerPaymentList> CustomerPaymentFactory => new Factory<CustomerPayment, CustomerPaymentList>(company);
        public Factory<PurchaseInvoice, PurchaseInvoiceList> PurchaseInvoiceFactory => new Factory<PurchaseInvoice, PurchaseInvoiceList>(company);
        public Factory<Payment, PaymentList> PaymentFactory => new Factory<Payment, PaymentList>(company);
        public Factory<AdvancePayment, AdvancePaymentList> AdvancePaymentFactory => new Factory<AdvancePayment, AdvancePaymentList>(company);
        public Factory<VendorCreditMemo, VendorCreditMemoList> VendorCreditMemoFactory => new Factory<VendorCreditMemo, VendorCreditMemoList>(company);
        public Factory<VendorReceipt, VendorReceiptList> VendorReceiptFactory => new Factory<VendorReceipt, VendorReceiptList>(company);
    }

    public class Factory<T, TList> where T : Entity, new() where TList : EntityList<T>, new()
    {
        private readonly Company company;

        internal Factory(Company company)
        {
            this.company = company;
        }

        /// <summary>An empty list; call Load to fill it.</summary>
        public TList List()
        {
            return new TList { Company = company };
        }

        /// <summary>Loads one entity; throws when the key is unknown.</summary>
        public T Load(EntityReference<T> key)
        {
            return (T)company.Find(typeof(T), key.Guid) ?? throw new KeyNotFoundException(typeof(T).Name + " " + key.Guid + " not found.");
        }

        /// <summary>A new entity, stored by its first Save.</summary>
        public T Create()
        {
            var entity = new T();
            entity.Attach(company);
            return entity;
        }
    }

    /// <summary>Contacts belong to a customer or a vendor and are stored with it.</summary>
    public class ContactFactory
    {
        private readonly Company company;

        internal ContactFactory(Company company)
        {
            this.company = company;
        }

        /// <summary>The contact with this key, or null.</summary>
        public Contact Load(EntityReference<Contact> key)
        {
            return new[] { typeof(Customer), typeof(Vendor) }.SelectMany(t => company.Query(t, null))
                .Cast<IContactOwner>().SelectMany(e => e.Contacts).FirstOrDefault(c => c.Key == key);
        }
    }
}
