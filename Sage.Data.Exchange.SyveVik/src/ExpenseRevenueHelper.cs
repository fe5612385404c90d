/*
 * Chooses which accounts and budgets feed expense and revenue views, and builds those views for
 * each period. When no accounts are configured, accounts are ranked by their balance change over
 * the last 90 days and the first three are used. When no budgets are configured, the first budget
 * in the company is used. The first time a default is chosen, its GUIDs are written back to the
 * configuration, so later calls load the saved choice instead of ranking again.
 * GetExpenseRevenueViews takes the resulting lists and numbers the views in sequence across all
 * periods.
 */
using Sage.Zenvato.API;
using Sage.Zenvato.API.Factories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// This class is meant to contain GetExpenseRevenue related helper methods that could be used on 
    /// either expense or revenue.
    /// This class is considered under systemwide, thus will not be supported by default.
    /// </summary>
    public static class ExpenseRevenueHelper
    {
        /// <summary>
        /// Gets the accounts ordered by their top balance change for the AccountType
        /// </summary>
        /// <param name="fullAccountList">The full list of accounts</param>
        /// <param name="type">The AccountType to query</param>
        /// <returns>List of Account objects</returns>
        private static List<Account> GetTop3Accounts(AccountList fullAccountList, AccountBudgetType type)
        {
            // create list of account balances for all accounts
            Dictionary<System.Guid, decimal> accountBalances = new Dictionary<System.Guid, decimal>();

            // gets balances for ALL accounts
            foreach (var account in fullAccountList)
            {
                // The balance 90 days before today is the starting point for measuring change. The
                // helper returns zero when the API throws.
                decimal lastYearBalance = AccountHelper.GetEndingBalanceHelper(account, DateTime.Today.Subtract(TimeSpan.FromDays(90)));
                // This is the change over the 90 days. If the balance went from 500 to 800, the
                // value is 300.
                decimal currentBalance = AccountHelper.GetEndingBalanceHelper(account, DateTime.Today) - lastYearBalance;

                // we want to grab the top for revenue accounts, so we inverse the value to sort descending
                if (type == AccountBudgetType.RevenueAccounts)
                {
                    // Revenue balances are negated so that the descending sort puts the most
                    // negative change first. A revenue change of -300 becomes 300 and ranks above
                    // a change of -100.
                    currentBalance = -currentBalance;
                }

                // Add throws if the same GUID appears twice in fullAccountList.
                accountBalances.Add(account.Key.Guid, currentBalance);
            }

            // Despite the method's name, every account with a non-empty GUID is returned in ranked
            // order. The cap of three is applied by the caller.
            List<Account> topAccounts = new List<Account>();

            // find the expense/revenue account
            foreach (Guid myGuid in accountBalances.OrderByDescending(x => x.Value).Select(x => x.Key))
            {
                if (myGuid != System.Guid.Empty)
                {
                    // Each ranked GUID is mapped back to its Account by searching the full list.
                    topAccounts.Add(fullAccountList.FirstOrDefault(x => x.Key.Guid == myGuid));
                }
            }

            return topAccounts;
        }

        /// <summary>
        /// Configured GUIDs take priority and are loaded in their configured order. Only when none
        /// are configured does the balance ranking decide the accounts.
        /// </summary>
        private static List<Account> GetSelectedAccountsHelper(Company company, List<System.Guid> accountGuids, AccountList fullAccountList, AccountBudgetType type)
        {
            List<Account> returnList = new List<Account>();

            if (accountGuids != null && accountGuids.Count > 0)
            {
                foreach (System.Guid accountGuid in accountGuids)
                {
                    try
                    {
                        // Each GUID is loaded separately, so one missing account does not stop the
                        // others from loading.
                        returnList.Add(company.Factories.AccountFactory.Load(Sage.Zenvato.API.EntityReference.Create<Account>(accountGuid)));
                    }
                    catch
                    {
                        // A failed load is logged and skipped. The result can then hold fewer
                        // accounts than are configured.
                        new ErrorLogHelper(company, Data.Exchange.Engine.EngineType.Publish).WriteError("Selected account not found.");
                    }
                }
            }
            else
            {
                returnList.AddRange(GetTop3Accounts(fullAccountList, type));
            }

            // The result never holds more than three accounts, whether they came from
            // configuration or from the ranking.
            return returnList.Take(3).ToList();
        }

        /// <summary>
        /// Resolves the accounts for one budget type and persists the default choice when the
        /// configuration had none. Any type other than the two account types throws.
        /// </summary>
        private static List<Account> GetSelectedAccounts(DataSyncAppService appService, Company company, AccountList fullAccountList, AccountBudgetType myType)
        {
            Config config = CommonHelper.GetConfiguration(appService);
            DataSource dataSourceConfig = CommonHelper.GetDataSourceConfiguration(config, company);

            switch (myType)
            {
                case AccountBudgetType.ExpenseAccounts:
                    {
                        // The configured list is passed in before the null or empty check below,
                        // so the helper decides between loaded and ranked accounts.
                        List<Account> returnAccounts = GetSelectedAccountsHelper(company, dataSourceConfig.ExpenseAccounts, fullAccountList, myType);
                        if (dataSourceConfig.ExpenseAccounts == null || dataSourceConfig.ExpenseAccounts.Count == 0)
                        {
                            // This runs only when nothing was configured, so an existing selection
                            // is never overwritten. The ranked top three are stored and reused on
                            // later calls.
                            dataSourceConfig.ExpenseAccounts = returnAccounts.Select(x => x.Key.Guid).ToList();
                            appService.SaveConfig(config, true);
                        }
                        return returnAccounts;
                    }
                case AccountBudgetType.RevenueAccounts:
                    {
                        List<Account> returnAccounts = GetSelectedAccountsHelper(company, dataSourceConfig.RevenueAccounts, fullAccountList, myType);
                        if (dataSourceConfig.RevenueAccounts == null || dataSourceConfig.RevenueAccounts.Count == 0)
                        {
                            // Revenue accounts follow the same rule, storing the ranked top three
                            // on first use.
                            dataSourceConfig.RevenueAccounts = returnAccounts.Select(x => x.Key.Guid).ToList();
                            appService.SaveConfig(config, true);
                        }
                        return returnAccounts;
                    }
                default:
                    throw new Exception("Unknown AccountBudgetType");
            }
        }

        /// <summary>
        /// Returns up to three expense accounts, either configured or ranked, using the same shared
        /// path as revenue.
        /// </summary>
        public static List<Account> GetSelectedExpenseAccounts(DataSyncAppService appService, Company company, AccountList fullAccountList)
        {
            return GetSelectedAccounts(appService, company, fullAccountList, AccountBudgetType.ExpenseAccounts);
        }
        /// <summary>
        /// Returns up to three revenue accounts, ranked by negated balance change when none are
        /// configured.
        /// </summary>
        public static List<Account> GetSelectedRevenueAccounts(DataSyncAppService appService, Company company, AccountList fullAccountList)
        {
            return GetSelectedAccounts(appService, company, fullAccountList, AccountBudgetType.RevenueAccounts);
        }

        /// <summary>
        /// Returns at most one budget: the first configured GUID, or else the company's first
        /// budget. If neither exists, the list is empty.
        /// </summary>
        private static List<Budget> GetSelectedBudgetsHelper(Company company, List<System.Guid> budgetGuids)
        {
            List<Budget> returnList = new List<Budget>();

            if (budgetGuids != null && budgetGuids.Count > 0)
            {
                try
                {
                    // Only budgetGuids[0] is loaded, and any further configured GUIDs are ignored.
                    returnList.Add(company.Factories.BudgetFactory.Load(Sage.Zenvato.API.EntityReference.Create<Budget>(budgetGuids[0])));
                }
                catch
                {
                    // If the configured budget cannot be loaded, the result is empty and the
                    // failure is logged.
                    new ErrorLogHelper(company, Data.Exchange.Engine.EngineType.Publish).WriteError("Selected budget not found.");
                }
            }
            else
            {
                BudgetList budgetList = company.Factories.BudgetFactory.List();
                budgetList.Load();

                // When no budget is configured and the company has no budgets, the result stays
                // empty.
                if (budgetList.Count > 0) // use first budget if none is selected
                {
                    returnList.Add(budgetList.FirstOrDefault());
                }
            }

            // ToList returns a new copy of the list.
            return returnList.ToList();
        }

        /// <summary>
        /// Resolves budgets for the expense or revenue budget type and saves a default on first
        /// use. Any other type throws.
        /// </summary>
        private static List<Budget> GetSelectedBudgets(DataSyncAppService appService, Company company, AccountBudgetType myType)
        {
            Config config = CommonHelper.GetConfiguration(appService);
            DataSource dataSourceConfig = CommonHelper.GetDataSourceConfiguration(config, company);

            switch (myType)
            {
                case AccountBudgetType.ExpenseBudgets:
                    {
                        List<Budget> returnBudgets = GetSelectedBudgetsHelper(company, dataSourceConfig.ExpenseBudgets);
                        if (dataSourceConfig.ExpenseBudgets == null || dataSourceConfig.ExpenseBudgets.Count == 0)
                        {
                            // If the company has no budgets, an empty list is saved here. Because
                            // the list is empty, the next call takes the default path again.
                            dataSourceConfig.ExpenseBudgets = returnBudgets.Select(x => x.Key.Guid).ToList();
                            appService.SaveConfig(config, true);
                        }
                        return returnBudgets;
                    }
                case AccountBudgetType.RevenueBudgets:
                    {
                        List<Budget> returnBudgets = GetSelectedBudgetsHelper(company, dataSourceConfig.RevenueBudgets);
                        if (dataSourceConfig.RevenueBudgets == null || dataSourceConfig.RevenueBudgets.Count == 0)
                        {
                            // Revenue budgets follow the same rule as expense budgets.
                            dataSourceConfig.RevenueBudgets = returnBudgets.Select(x => x.Key.Guid).ToList();
                            appService.SaveConfig(config, true);
                        }
                        return returnBudgets;
                    }
                default:
                    throw new Exception("Unknown AccountBudgetType");
            }
        }

        /// <summary>
        /// Returns the selected expense budget as a list with zero or one item.
        /// </summary>
        public static List<Budget> GetSelectedExpenseBudgets(DataSyncAppService appService, Company company)
        {
            return GetSelectedBudgets(appService, company, AccountBudgetType.ExpenseBudgets);
        }

        /// <summary>
        /// Returns the selected revenue budget as a list with zero or one item.
        /// </summary>
        public static List<Budget> GetSelectedRevenueBudgets(DataSyncAppService appService, Company company)
        {
            return GetSelectedBudgets(appService, company, AccountBudgetType.RevenueBudgets);
        }

        /// <summary>
        /// For each period, this adds one view per selected account, then one view built from the
        /// selected accounts and the full account list, then one view from the budgets. viewCount
        /// is increased before each view, so numbers start at 1 and continue across periods. With
        /// three accounts, each period adds five views: numbers 1 to 5 for the first period and 6
        /// to 10 for the second.
        /// </summary>
        public static List<ExpenseRevenueView> GetExpenseRevenueViews(Zenvato.API.Company company, List<Account> selectedAccounts, List<Budget> selectedBudgets, AccountList fullAccountList, bool isRevenue = false)
        {
            List<ExpenseRevenueView> returnList = new List<ExpenseRevenueView>();

            int viewCount = 0;

            // Periods come from PeriodHelper relative to today's date.
            foreach (var period in PeriodHelper.GetPeriodList(company, DateTime.Today))
            {
                for (int i = 0; i < selectedAccounts.Count; i++)
                {
                    viewCount++;
                    returnList.Add(new ExpenseRevenueView(selectedAccounts, i, period, isRevenue, viewCount));
                }

                viewCount++;
                // This overload takes the selected accounts together with the full list, which
                // makes it a separate view from the per-account views above.
                returnList.Add(new ExpenseRevenueView(selectedAccounts, fullAccountList, period, isRevenue, viewCount));

                viewCount++;
                // A budget view is added for every period even when selectedBudgets is empty.
                returnList.Add(new ExpenseRevenueView(selectedBudgets, fullAccountList, period, isRevenue, viewCount));
            }

            return returnList;
        }

        /// <summary>
        /// Selects the configuration list for the shared selection methods. The account methods
        /// accept only the two account values, and the budget methods accept only the two budget
        /// values.
        /// </summary>
        private enum AccountBudgetType
        {
            ExpenseAccounts,
            RevenueAccounts,
            ExpenseBudgets,
            RevenueBudgets
        }
    }
}
