/*
 * Totals profit-and-loss and aging figures as of a given date. Income and expenses are built by
 * loading accounts of one classification at a time and adding each account's ending balance;
 * receivables and payables add up the values of the customer and vendor aging entries.
 */
using System;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
 
namespace Sage.Data.Exchange.SyveVik
{
    public static class ProfitLossHelper
    {
        public static decimal GetTotalIncome(Company company, DateTime dateTime)
        {
            return GetTotalAccountsAmount(company, AccountClassification.Revenue, dateTime);
        }

        public static decimal GetTotalExpenses(Company company, DateTime dateTime)
        {
            // Expenses are two separate filtered loads, one for expense accounts and one for
            // cost-of-sales accounts, added together.
            return GetTotalAccountsAmount(company, AccountClassification.Expense, dateTime) +
                   GetTotalAccountsAmount(company, AccountClassification.CostOfSales, dateTime);
        }

        public static decimal GetTotalAgedReceivables(DateTime dateTime)
        {
            decimal result = 0;
            // Every aging entry's Value goes into one total; with no entries the result stays 0.
            var agingDatas = Customer.GetTotalAgedReceivables(dateTime);
            foreach (var agingData in agingDatas)
            {
                result += agingData.Value;
            }
            return result;
        }

        public static decimal GetTotalAgedPayables(DateTime dateTime)
        {
            decimal result = 0;
            var agingDatas = Vendor.GetTotalAgedPayables(dateTime);
            foreach (var agingData in agingDatas)
            {
                result += agingData.Value;
            }
            return result;
        }

        private static decimal GetTotalAccountsAmount(Company company, AccountClassification accountType, DateTime dateTime)
        {
            decimal result = 0;
            var accountsCollection = company.Factories.AccountFactory.List();
            var loadModifiers = LoadModifiers.Create();
            // The classification filter is set before Load, so only accounts of the requested type
            // are summed.
            loadModifiers.Filters = FilterExpression.Equal(
                FilterExpression.Property("Account.Classification"),
                FilterExpression.Constant(accountType));
            accountsCollection.Load(loadModifiers);
            foreach (Account account in accountsCollection)
            {
                // Each account contributes its ending balance as of dateTime.
                result += AccountHelper.GetEndingBalanceHelper(account, dateTime);
            }
            return result;
        }
    }
}
