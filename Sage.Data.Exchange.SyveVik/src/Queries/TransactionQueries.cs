/*
 * Declares the transaction-side queries. There is one query per kind of transaction, each building
 * its own reader. Others give aged receivable and payable totals, the receivable and payable
 * account and transaction readers, revenue and expense per month, and a profit and loss summary.
 * The Trx and account queries hand the company and delta state to readers that load their own rows
 * during construction, inside Run. The view queries compute their rows here through ViewQuery.
 * GetAgedTotals and WithDeletedRows are shared with PayableQuery and ExpenseQuery, which differ
 * only in the ages, accounts, sign and type they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Entities;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// The transaction resource itself; its rows come from the Trx queries.
    /// </summary>
    public class TransactionQuery : ViewQuery<TransactionView>
    {
        /// <summary>
        /// Has no rows of its own. It declares the "transaction" schema, the same name that
        /// TransactionReaderBase gives the Trx readers.
        /// </summary>
        public TransactionQuery(DataSyncAppService appService)
            : base(appService, "transaction", (company, stateBefore) => Enumerable.Empty<TransactionView>())
        {
        }
    }

    public class TrxAdvancePaymentQuery : QueryBase
    {
        /// <summary>
        /// The reader loads its rows in its constructor, so they are fetched before Run closes the
        /// company.
        /// </summary>
        public TrxAdvancePaymentQuery(DataSyncAppService appService)
            : base(appService, "trxAdvancePayment", (company, stateBefore) => new AdvancedPaymentReader(company, stateBefore))
        {
        }
    }

    public class TrxAdvanceReceiptQuery : QueryBase
    {
        public TrxAdvanceReceiptQuery(DataSyncAppService appService)
            : base(appService, "trxAdvanceReceipt", (company, stateBefore) => new AdvancedReceiptReader(company, stateBefore))
        {
        }
    }

    public class TrxPaymentQuery : QueryBase
    {
        public TrxPaymentQuery(DataSyncAppService appService)
            : base(appService, "trxPayment", (company, stateBefore) => new PaymentReader(company, stateBefore))
        {
        }
    }

    public class TrxPurchaseInvoiceQuery : QueryBase
    {
        public TrxPurchaseInvoiceQuery(DataSyncAppService appService)
            : base(appService, "trxPurchaseInvoice", (company, stateBefore) => new PurchaseInvoiceReader(company, stateBefore))
        {
        }
    }

    public class TrxReceiptQuery : QueryBase
    {
        public TrxReceiptQuery(DataSyncAppService appService)
            : base(appService, "trxReceipt", (company, stateBefore) => new TrxReceiptReader(company, stateBefore))
        {
        }
    }

    public class TrxSalesInvoiceQuery : QueryBase
    {
        public TrxSalesInvoiceQuery(DataSyncAppService appService)
            : base(appService, "trxSalesInvoice", (company, stateBefore) => new SalesInvoiceReader(company, stateBefore))
        {
        }
    }

    public class ReceivableQuery : ViewQuery<PayableReceivableView>
    {
        public ReceivableQuery(DataSyncAppService appService)
            : base(appService, "receivable", (company, stateBefore) =>
                GetAgedTotals(company, company.Defaults.Receivables.Ages, date => Customer.GetTotalAgedReceivables(date).Select(x => x.Value)))
        {
        }

        /// <summary>
        /// Per month of the last year, the total in each age bracket as of the month's end (or today).
        /// </summary>
        internal static IEnumerable<PayableReceivableView> GetAgedTotals(Company company, IEnumerable<AgeDefinition> ages, Func<DateTime, IEnumerable<decimal>> getTotals)
        {
            // The ages are materialized once, so every view of every period gets the same list
            // instead of re-enumerating the source.
            List<AgeDefinition> ageList = ages.ToList();
            return PeriodHelper.GetLastYearPeriodList(company).SelectMany(period =>
                getTotals(period.GetEndDateOrToday()).Select((total, i) => new PayableReceivableView(period, i, ageList, total)));
        }
    }

    public class ReceivableAccountQuery : QueryBase
    {
        public ReceivableAccountQuery(DataSyncAppService appService)
            : base(appService, "receivableAccount", (company, stateBefore) => new ReceivableAccountReader(company, stateBefore, appService))
        {
        }
    }

    public class ReceivableTransactionQuery : QueryBase
    {
        public ReceivableTransactionQuery(DataSyncAppService appService)
            : base(appService, "receivableTransaction", (company, stateBefore) => new ReceivableTransactionReader(company, stateBefore, appService))
        {
        }
    }

    /// <summary>
    /// As <see cref="ReceivableQuery"/>, for what the company owes; the credits are shown positive.
    /// </summary>
    public class PayableQuery : ViewQuery<PayableReceivableView>
    {
        public PayableQuery(DataSyncAppService appService)
            : base(appService, "payable", (company, stateBefore) =>
                ReceivableQuery.GetAgedTotals(company, company.Defaults.Payables.Ages, date => Vendor.GetTotalAgedPayables(date).Select(x => -x.Value)))
        {
        }
    }

    public class PayableAccountQuery : QueryBase
    {
        public PayableAccountQuery(DataSyncAppService appService)
            : base(appService, "payableAccount", (company, stateBefore) => new PayableAccountReader(company, stateBefore, appService))
        {
        }
    }

    public class PayableTransactionQuery : QueryBase
    {
        public PayableTransactionQuery(DataSyncAppService appService)
            : base(appService, "payableTransaction", (company, stateBefore) => new PayableTransactionReader(company, stateBefore, appService))
        {
        }
    }

    /// <summary>
    /// Per month: the selected revenue accounts, the other revenue accounts together and the selected budget,
    /// then a deleted row for each row the last run had more.
    /// </summary>
    public class RevenueQuery : ViewQuery<ExpenseRevenueView>
    {
        public RevenueQuery(DataSyncAppService appService)
            : base(appService, "revenue", (company, stateBefore) =>
            {
                // The revenue accounts are loaded once and passed twice: to pick the selected
                // accounts and as the full list they are chosen from.
                AccountList accounts = GetAccounts(company, AccountClassification.Revenue);
                return WithDeletedRows(company, appService, CommonDeleteRowsTransactionType.Revenue, ExpenseRevenueHelper.GetExpenseRevenueViews(company,
                    ExpenseRevenueHelper.GetSelectedRevenueAccounts(appService, company, accounts), ExpenseRevenueHelper.GetSelectedRevenueBudgets(appService, company), accounts, true));
            })
        {
        }

        internal static List<ExpenseRevenueView> WithDeletedRows(Company company, DataSyncAppService appService, CommonDeleteRowsTransactionType type, List<ExpenseRevenueView> views)
        {
            // views.Count is read before AddRange, so the deleted rows are not counted in the
            // number handed to the helper. For example, 30 current rows plus 2 deleted rows give
            // 32.
            views.AddRange(CommonDeleteRowsHelper<ExpenseRevenueView>.CreateDeletedTransactionViews(company, appService, views.Count, type));
            // Returns the same list that was passed in, now extended.
            return views;
        }
    }

    /// <summary>
    /// As <see cref="RevenueQuery"/>, for the expense accounts.
    /// </summary>
    public class ExpenseQuery : ViewQuery<ExpenseRevenueView>
    {
        public ExpenseQuery(DataSyncAppService appService)
            : base(appService, "expense", (company, stateBefore) =>
            {
                AccountList accounts = GetAccounts(company, AccountClassification.Expense);
                // Same as revenue, but with expense accounts, expense budgets and the Expense
                // delete type; the final flag of the revenue call is left out here.
                return RevenueQuery.WithDeletedRows(company, appService, CommonDeleteRowsTransactionType.Expense, ExpenseRevenueHelper.GetExpenseRevenueViews(company,
                    ExpenseRevenueHelper.GetSelectedExpenseAccounts(appService, company, accounts), ExpenseRevenueHelper.GetSelectedExpenseBudgets(appService, company), accounts));
            })
        {
        }
    }

    /// <summary>
    /// Today's totals: revenue, expenses with cost of sales, net profit, and what customers and suppliers are owed.
    /// </summary>
    public class ProfitLossQuery : ViewQuery<ProfitLossView>
    {
        public ProfitLossQuery(DataSyncAppService appService)
            : base(appService, "profitLoss", (company, stateBefore) =>
            {
                // A single date is used for all five totals, so they are taken as of the same day.
                DateTime today = DateTime.Today;
                // Income is negated, so a total of -5000 becomes 5000; with expenses of 3000, the
                // net profit row is 2000.
                decimal income = -ProfitLossHelper.GetTotalIncome(company, today);
                decimal expenses = ProfitLossHelper.GetTotalExpenses(company, today);
                // Always five rows, in this order.
                return new[]
                {
                    new ProfitLossView(ProfitLossView.ProfitLossType.Income, income),
                    new ProfitLossView(ProfitLossView.ProfitLossType.Expenses, expenses),
                    new ProfitLossView(ProfitLossView.ProfitLossType.NetProfit, income - expenses),
                    new ProfitLossView(ProfitLossView.ProfitLossType.Receivables, ProfitLossHelper.GetTotalAgedReceivables(today)),
                    new ProfitLossView(ProfitLossView.ProfitLossType.Payables, -ProfitLossHelper.GetTotalAgedPayables(today))
                };
            })
        {
        }
    }
}
