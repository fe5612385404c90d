/*
 * Builds monthly expense or revenue rows for export, one per constructor call, each identified by
 * a caller-supplied counter. A row can cover one selected account, every account outside the
 * selection, or the first selected budget, or it can simply mark an Id as deleted. Amounts are
 * period movements, and they are negated for revenue. Month is taken from the period's end date.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Data.Exchange.SyveVik
{
    public class ExpenseRevenueView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("code")]
        public string Code { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("amount")]
        public decimal Amount { get; private set; }

        [JsonProperty("month")]
        public string Month { get; private set; }

        [JsonProperty("schema")]
        public string Schema { get { return string.Empty; } }

        [JsonProperty("extensionProperties")]
        public object ExtensionProperties { get { return null; } }

        [JsonProperty("isDeleted")]
        public string IsDeleted { get; private set; }

        /// <summary>
        /// Row for the account at index i, which must be a valid index. The code is one-based, so i
        /// = 0 gives "Chartofaccounts1".
        /// </summary>
        public ExpenseRevenueView(List<Account> selectedAccounts, int i, PeriodView myPeriod, bool isRevenue, int viewCount)
        {
            Id = viewCount.ToString();
            Initialize(selectedAccounts[i].ID, myPeriod);
            Code = "Chartofaccounts" + (i + 1);
            Description = selectedAccounts[i].Description;
            Amount = GetAccountTotal(selectedAccounts[i], myPeriod);
            // Revenue amounts are negated; for example, a movement of 500 is reported as -500.
            if (isRevenue)
            {
                Amount = -Amount;
            }
        }

        /// <summary>
        /// Catch-all row that adds up the movement of every account in fullAccountList whose key
        /// GUID matches no selected account. Each account is looked up with a linear scan of the
        /// selection.
        /// </summary>
        public ExpenseRevenueView(List<Account> selectedAccounts, AccountList fullAccountList, PeriodView periodView, bool isRevenue, int viewCount)
        {
            Id = viewCount.ToString();
            decimal sum = 0.0M;
            foreach (Account myAccount in fullAccountList)
            {
                Account selectedAccount = selectedAccounts.FirstOrDefault(x => x.Key.Guid == myAccount.Key.Guid);
                if (selectedAccount == null)
                {
                    sum += GetAccountTotal(myAccount, periodView);
                }
            }
            Initialize("OtherAccounts", periodView);
            Description = "Other Accounts";
            Code = "Chartofaccountrest";
            Amount = sum;
            if (isRevenue)
            {
                Amount = -Amount;
            }
        }

        public ExpenseRevenueView(List<Budget> selectedBudgets, AccountList fullAccountList, PeriodView myPeriod, bool isRevenue, int viewCount)
        {
            Id = viewCount.ToString();
            // With no budget selected, this returns a placeholder row with amount 0; otherwise
            // only the first budget is used.
            if (selectedBudgets.Count == 0)
            {
                Initialize("Budget", myPeriod);
                Description = "Budget Description";
                Code = "Budget";
                Amount = 0.0M;
            }
            else
            {
                Initialize(selectedBudgets[0].ID, myPeriod);
                Description = selectedBudgets[0].Description;
                Code = "Budget";
                Amount = GetBudgetTotal(fullAccountList, selectedBudgets[0], myPeriod);
            }
            if (isRevenue)
            {
                Amount = -Amount;
            }
        }

        /// <summary>
        /// Marks the row with this Id as deleted, leaving all other fields unset.
        /// </summary>
        public ExpenseRevenueView(int viewCount)
        {
            Id = viewCount.ToString();
            IsDeleted = true.ToString();
        }

        /// <summary>
        /// Movement over the period: the ending balance at the period end, or today from
        /// GetEndDateOrToday, minus the beginning balance at the start. For example, 1,500 - 1,000
        /// gives 500.
        /// </summary>
        private decimal GetAccountTotal(Account myAccount, PeriodView periodView)
        {
            return myAccount.GetEndingBalance(periodView.GetEndDateOrToday()) - myAccount.GetBeginningBalance(periodView.GetStartDate());
        }

        /// <summary>
        /// Adds the first entry that Amounts returns for each account over the period. Each account
        /// must yield at least one entry.
        /// </summary>
        private decimal GetBudgetTotal(AccountList myAccounts, Budget myBudget, PeriodView myPeriod)
        {
            decimal sum = 0.0M;
            foreach (Account account in myAccounts)
            {
                sum += myBudget.Amounts(account.Key, myPeriod.GetStartDate(), myPeriod.GetEndDate())[0].Value;
            }
            return sum;
        }

        /// <summary>
        /// Marks the row as live and formats Month as the end date's year, a hyphen and a
        /// zero-padded two-digit month.
        /// </summary>
        private void Initialize(string id, PeriodView myPeriod)
        {
            IsDeleted = false.ToString();
            Month = myPeriod.GetEndDate().Year + "-" + myPeriod.GetEndDate().ToString("MM");
        }
    }
}
