/*
 * Detects deletions by comparing a caller-supplied current row count with the count stored for the
 * company in the saved configuration. It creates one placeholder row per missing position.
 * CreateDeletedTransactionViews first calls GetAndReplaceLastTransactionCount, which reads the
 * previous count and stores the current count in one step. The stored count therefore changes on
 * every call, including calls that return nothing. Each call is measured against the count left by
 * the call before it for the same transaction type.
 */
using System;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// This class is meant to contain GetDeletedTransactions() helper methods.
    /// This class is considered under systemwide, thus will not be supported by default.
    /// </summary>
    public static class CommonDeleteRowsHelper<ReturnType>
    {
        public static List<ReturnType> CreateDeletedTransactionViews(Zenvato.API.Company company, DataSyncAppService appService, int currentTransactionCount, CommonDeleteRowsTransactionType transactionType)
        {
            List<ReturnType> returnList = new List<ReturnType>();
            // This has to run before the early return, so that the new count is stored even when
            // nothing was deleted.
            int lastTransactionCount = GetAndReplaceLastTransactionCount(company, appService, currentTransactionCount, transactionType);

            // Only return an empty list
            // if lastCount is equal to zero or if lastCount is not greater than the currentCount;
            // otherwise transactions in Sage were deleted.
            if (lastTransactionCount == 0 || lastTransactionCount <= currentTransactionCount)
            {
                // A stored count of zero is treated as having no baseline yet, so the first run
                // never reports deletions, and a count that stayed the same or grew yields no
                // rows.
                return returnList;
            }

            // With a stored count of 10 and a current count of 7, i runs from 1 to 3 and creates
            // rows for positions 8, 9 and 10, the slots past the current end.
            for (int i = 1; i <= (lastTransactionCount - currentTransactionCount); i++)
            {
                // ReturnType must have a public constructor that takes a single int, because
                // Activator.CreateInstance throws at run time if no matching constructor exists.
                returnList.Add((ReturnType)Activator.CreateInstance(typeof(ReturnType), (currentTransactionCount + i)));
            }
            return returnList;
        }

        /// <summary>
        /// Returns the count stored by the previous call for this transaction type and writes the
        /// current count in its place. It then persists the whole configuration.
        /// </summary>
        private static int GetAndReplaceLastTransactionCount(Zenvato.API.Company company, DataSyncAppService appService, int currentTransactionCount, CommonDeleteRowsTransactionType transactionType)
        {
            Config config = CommonHelper.GetConfiguration(appService);
            DataSource dataSourceConfig = CommonHelper.GetDataSourceConfiguration(config, company);
            int lastTransactionCount = 0;

            // Each transaction type has its own stored counter, so counts for one type never
            // affect another.
            switch (transactionType)
            {
                case CommonDeleteRowsTransactionType.ReceivableTransaction:
                    lastTransactionCount = dataSourceConfig.LastReceivableTransactionCount;
                    dataSourceConfig.LastReceivableTransactionCount = currentTransactionCount;
                    break;
                case CommonDeleteRowsTransactionType.PayableTransaction:
                    lastTransactionCount = dataSourceConfig.LastPayableTransactionCount;
                    dataSourceConfig.LastPayableTransactionCount = currentTransactionCount;
                    break;
                case CommonDeleteRowsTransactionType.PayableAccount:
                    lastTransactionCount = dataSourceConfig.LastPayableAccountCount;
                    dataSourceConfig.LastPayableAccountCount = currentTransactionCount;
                    break;
                case CommonDeleteRowsTransactionType.ReceivableAccount:
                    lastTransactionCount = dataSourceConfig.LastReceivableAccountCount;
                    dataSourceConfig.LastReceivableAccountCount = currentTransactionCount;
                    break;
                case CommonDeleteRowsTransactionType.Expense:
                    lastTransactionCount = dataSourceConfig.LastExpenseCount;
                    dataSourceConfig.LastExpenseCount = currentTransactionCount;
                    break;
                case CommonDeleteRowsTransactionType.Revenue:
                    lastTransactionCount = dataSourceConfig.LastRevenueCount;
                    dataSourceConfig.LastRevenueCount = currentTransactionCount;
                    break;
                default:
                    // An unexpected type throws here, before SaveConfig, so the configuration is
                    // not changed.
                    throw new Exception("Type not expected in GetAndReplaceLastTranasctioncount()");
            }

            // Saving right away makes the replaced count the baseline for the next call, even if
            // the caller later fails.
            appService.SaveConfig(config, true);

            return lastTransactionCount;
        }
    }
}
