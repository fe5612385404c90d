/*
 * Defines one query per resource of the sync. Each passes its resource name and a function, from
 * the opened company and the previous delta state to rows, to ViewQuery or QueryBase. Most queries
 * wrap accounts, periods, customers, suppliers or tax codes as views. The EmptyQuery ones give a
 * schema with no rows. CheckForResetQuery instead overrides CreateReader: it reads the saved
 * configuration and, when a hard reset is flagged, throws instead of returning a reader. The delta
 * state goes to the customer and supplier helpers, and SupplierQuery also uses it to tell a full
 * run from an incremental one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// Runs first: when the data source asks for a hard reset, clears the request and the row counts and
    /// throws <see cref="RequiresResetException"/>, so that the dataset is reset before it is synchronised again.
    /// </summary>
    public class CheckForResetQuery : EmptyQuery
    {
        public CheckForResetQuery(DataSyncAppService appService) : base(appService, "checkForReset")
        {
        }

        protected override IDataReader CreateReader(Company company, QueryDeltaState stateBefore)
        {
            // Loads the whole configuration so it can be saved back as a whole once the data
            // source inside it has been changed.
            Config config = AppService.GetConfig();
            DataSource dataSource = CommonHelper.GetDataSourceConfiguration(config, company);
            // When the flag is false, nothing is written and the query falls through to the empty
            // reader of its base.
            if (dataSource.RequiresHardReset)
            {
                // The flag is cleared before saving, so the next run finds it false and passes
                // through instead of throwing again.
                dataSource.RequiresHardReset = false;
                dataSource.LastFullResetDate = DateTime.Today;
                // The chained assignment is evaluated right to left, so all six counters end at 0.
                dataSource.LastPayableTransactionCount = dataSource.LastReceivableTransactionCount = dataSource.LastPayableAccountCount =
                    dataSource.LastReceivableAccountCount = dataSource.LastExpenseCount = dataSource.LastRevenueCount = 0;
                // The save must come before the throw, because nothing after the throw runs.
                AppService.SaveConfig(config, true);
                throw new RequiresResetException();
            }
            // Returns the reader of EmptyQuery: the "checkForReset" schema with no rows.
            return base.CreateReader(company, stateBefore);
        }
    }

    public class AccountQuery : ViewQuery<AccountView>
    {
        /// <summary>
        /// No classification is passed to GetAccounts, so every account of the company becomes one
        /// row.
        /// </summary>
        public AccountQuery(DataSyncAppService appService)
            : base(appService, "account", (company, stateBefore) => GetAccounts(company).Select(x => new AccountView(x)))
        {
        }
    }

    public class AccountGroupQuery : ViewQuery<AccountGroupView>
    {
        /// <summary>
        /// Gives one row per value of the AccountClassification enum, whether or not any account
        /// has that classification; the company goes to each view alongside the value.
        /// </summary>
        public AccountGroupQuery(DataSyncAppService appService)
            : base(appService, "accountGroup", (company, stateBefore) =>
                Enum.GetValues(typeof(AccountClassification)).Cast<AccountClassification>().Select(x => new AccountGroupView(company, x)))
        {
        }
    }

    /// <summary>
    /// The opening balance and the movement of each period, per account and financial year.
    /// </summary>
    public class ActualQuery : ViewQuery<ActualView>
    {
        /// <summary>
        /// Pairs each account with each financial year: the full period list is grouped by year,
        /// and each group's periods go to one view. For example, 10 accounts and 3 financial years
        /// give 30 rows. GroupBy keeps the years in the order they first appear in the list.
        /// </summary>
        public ActualQuery(DataSyncAppService appService)
            : base(appService, "actual", (company, stateBefore) => GetAccounts(company).SelectMany(account =>
                PeriodHelper.GetFullList(company).GroupBy(x => x.FinancialYear).Select(year => new ActualView(account, year.ToList()))))
        {
        }
    }

    public class AccountStatusQuery : QueryBase
    {
        /// <summary>
        /// The three column names are fixed here. RowReader takes each column's type from the first
        /// credit status row and falls back to object when the list is empty or a value is null.
        /// </summary>
        public AccountStatusQuery(DataSyncAppService appService)
            : base(appService, "accountStatus", (company, stateBefore) =>
                new RowReader("accountStatus", new[] { "id", "numeric", "description" }, CustomerCreditStatuses.GetCreditStatusList()))
        {
        }
    }

    public class BankQuery : ViewQuery<BankView>
    {
        /// <summary>
        /// Only accounts classified as Cash are loaded, because GetAccounts applies the
        /// classification as a filter on the load itself.
        /// </summary>
        public BankQuery(DataSyncAppService appService)
            : base(appService, "bank", (company, stateBefore) => GetAccounts(company, AccountClassification.Cash).Select(x => new BankView(x)))
        {
        }
    }

    public class BudgetQuery : EmptyQuery
    {
        public BudgetQuery(DataSyncAppService appService) : base(appService, "budget")
        {
        }
    }

    /// <summary>
    /// The company's one chart of accounts, named by the company's id as the account groups refer to it.
    /// </summary>
    public class ChartOfAccountsQuery : ViewQuery<CompanyView>
    {
        /// <summary>
        /// Uses the same view as CompanyQuery, so this resource and "company" carry the same single
        /// row.
        /// </summary>
        public ChartOfAccountsQuery(DataSyncAppService appService)
            : base(appService, "chartOfAccounts", (company, stateBefore) => new[] { new CompanyView(company) })
        {
        }
    }

    public class CommunicationQuery : EmptyQuery
    {
        public CommunicationQuery(DataSyncAppService appService) : base(appService, "communication")
        {
        }
    }

    public class CompanyQuery : ViewQuery<CompanyView>
    {
        public CompanyQuery(DataSyncAppService appService)
            : base(appService, "company", (company, stateBefore) => new[] { new CompanyView(company) })
        {
        }
    }

    public class CostQuery : EmptyQuery
    {
        public CostQuery(DataSyncAppService appService) : base(appService, "cost")
        {
        }
    }

    /// <summary>
    /// The contacts of the active customers and suppliers saved since the last run.
    /// </summary>
    public class ContactQuery : ViewQuery<ContactView>
    {
        /// <summary>
        /// Customers' contacts come first, then suppliers' contacts. The Concat is lazy and is only
        /// enumerated when ViewReader copies the views, which happens while the company is still
        /// open.
        /// </summary>
        public ContactQuery(DataSyncAppService appService)
            : base(appService, "contact", (company, stateBefore) =>
                CustomerSupplierHelper.GetCustomers(company, stateBefore).SelectMany(x => x.Contacts.Select(c => new ContactView(x, c)))
                    .Concat(CustomerSupplierHelper.GetVendors(company, stateBefore).SelectMany(x => x.Contacts.Select(c => new ContactView(x, c)))))
        {
        }
    }

    /// <summary>
    /// The active customers saved since the last run.
    /// </summary>
    public class CustomerQuery : ViewQuery<CustomerSupplierView>
    {
        public CustomerQuery(DataSyncAppService appService)
            : base(appService, "customer", (company, stateBefore) =>
                CustomerSupplierHelper.GetCustomers(company, stateBefore).Select(x => new CustomerSupplierView(x)))
        {
        }
    }

    public class DivisionQuery : EmptyQuery
    {
        public DivisionQuery(DataSyncAppService appService) : base(appService, "division")
        {
        }
    }

    public class NoteQuery : EmptyQuery
    {
        public NoteQuery(DataSyncAppService appService) : base(appService, "note")
        {
        }
    }

    public class PeriodQuery : ViewQuery<PeriodView>
    {
        /// <summary>
        /// PeriodHelper already returns PeriodView items, so no mapping is needed.
        /// </summary>
        public PeriodQuery(DataSyncAppService appService)
            : base(appService, "period", (company, stateBefore) => PeriodHelper.GetFullList(company))
        {
        }
    }

    public class ProjectQuery : EmptyQuery
    {
        public ProjectQuery(DataSyncAppService appService) : base(appService, "project")
        {
        }
    }

    public class SettingsQuery : EmptyQuery
    {
        public SettingsQuery(DataSyncAppService appService) : base(appService, "setting")
        {
        }
    }

    public class SalesTaxCodeQuery : ViewQuery<SalesTaxCodeView>
    {
        public SalesTaxCodeQuery(DataSyncAppService appService)
            : base(appService, "salesTaxCode", (company, stateBefore) =>
            {
                SalesTaxCodeList salesTaxCodes = company.Factories.SalesTaxCodeFactory.List();
                // The list must be loaded before it is enumerated below.
                salesTaxCodes.Load();
                // A default view is put in front of the loaded codes, so 4 tax codes give 5 rows
                // with the default first.
                return salesTaxCodes.Select(x => new SalesTaxCodeView(x)).Prepend(new SalesTaxCodeView());
            })
        {
        }
    }

    /// <summary>
    /// The active suppliers saved since the last run; a full run also gives the placeholder of payments without a supplier.
    /// </summary>
    public class SupplierQuery : ViewQuery<CustomerSupplierView>
    {
        public SupplierQuery(DataSyncAppService appService)
            : base(appService, "supplier", (company, stateBefore) =>
            {
                var views = CustomerSupplierHelper.GetVendors(company, stateBefore).Select(x => new CustomerSupplierView(x));
                // A null state or an empty state value marks a full run, which adds the
                // placeholder row in front; an incremental run returns only the vendors.
                return string.IsNullOrEmpty(stateBefore?.Value) ? views.Prepend(new CustomerSupplierView()) : views;
            })
        {
        }
    }
}
