/*
 * Builds report rows of aged payable or receivable balances. Aging records fetched for the current
 * date are matched to entities by Key and summed into per-bracket totals, and entities with no
 * aging data are added with zero amounts. For each bracket the five top-ranked entities are
 * picked, and their amounts are subtracted from that bracket's total, leaving an "other"
 * remainder. Views are emitted for each picked entity and bracket, then one total row per bracket,
 * then the deleted-transaction rows, with one shared counter numbering all rows in that order.
 */
using Newtonsoft.Json.Linq;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Entities.Collections;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using Sage.Data.Exchange.Engine;

namespace Sage.Data.Exchange.SyveVik
    {
    public static class PayableReceivableAccountHelper<T>
        {
        public static List<PayableReceivableAccountView> CreatePayableReceivableAccountViews(Company company, DataSyncAppService appService, dynamic entityList, AgeDefinitionCollection ageDefaults, CommonDeleteRowsTransactionType transactionType)
            {
            int rowCounter = 0;
            var views = new List<PayableReceivableAccountView>();
            var agingList = new List<KeyValuePair<T, List<decimal>>>();
            var top5List = new List<KeyValuePair<T, List<decimal>>>();
            // Indexed by aging bracket. Each entity's value list is read up to ageDefaults.Count
            // entries, so it must have at least that many.
            decimal[] totalList = new decimal[ageDefaults.Count];

            foreach (var agingData in GetAgingData(transactionType, DateTime.Now))
                {
                try
                    {
                    // First throws InvalidOperationException when no entity has this aging key.
                    // The catch logs it and skips the record, so its amounts never reach the
                    // totals.
                    agingList.Add(new KeyValuePair<T, List<decimal>>((from T x in (IEnumerable)entityList where ((dynamic)x).Key == agingData.Key select x).First(), ((List<AgingData>)agingData.Value).Select(x => x.Value).ToList()));
                    }
                catch (InvalidOperationException)
                    {
                    // No matching entity found in sync list
                    new ErrorLogHelper(company, EngineType.BackupAgeMonitor).WriteError("Aging Data found for " + typeof(T).Name + ", but matching " + typeof(T).Name + " not found.");
                    }
                }

            foreach (var entity in agingList)
                {
                for (int i = 0; i < ageDefaults.Count; i++)
                    totalList[i] += entity.Value[i];
                }

            var keyList = agingList.Select(x => x.Key).ToList();

            // Entities without aging data get all-zero lists so they can still fill the top five,
            // for example when fewer than five entities have balances.
            foreach (var entity in entityList)
                {
                decimal[] noAgingData = new decimal[ageDefaults.Count];

                if (!keyList.Contains(entity))
                    agingList.Add(new KeyValuePair<T, List<decimal>>(entity, noAgingData.ToList()));
                }

            // need to split amount into a "other" column
            for (int i = 0; i < ageDefaults.Count; i++)
                {
                // The subtraction runs for each entity in this bracket's top five, so an entity
                // ranked in several brackets is removed from each of them, while top5List keeps it
                // only once. For example, a bracket total of 1000 with top five summing to 800
                // leaves 200 as "other".
                foreach (var entity in GetSortedTop5List(agingList, i))
                    {
                    totalList[i] -= entity.Value[i];
                    if (!top5List.Contains(entity))
                        top5List.Add(entity);
                    }
                }

            foreach (var entity in top5List)
                {
                for (int i = 0; i < ageDefaults.Count; i++)
                    {
                    rowCounter++;
                    // Each picked entity yields one view per bracket, so this adds picked entities
                    // × bracket count rows.
                    views.Add(new PayableReceivableAccountView((dynamic)entity.Key, ageDefaults, i, entity.Value, rowCounter));
                    }
                }

            for (int i = 0; i < ageDefaults.Count; i++)
                {
                rowCounter++;
                // totalList now holds only the remaining "other" amounts per bracket.
                views.Add(new PayableReceivableAccountView(transactionType, ageDefaults[i].Label, i, totalList, rowCounter));
                }

            // This has to go last
            views.AddRange(CommonDeleteRowsHelper<PayableReceivableAccountView>.CreateDeletedTransactionViews(company, appService, rowCounter, transactionType));

            return views;
            }

        /// <summary>
        /// For Customer, the largest positive amounts come first. For other types the values are
        /// negated before the descending sort, so the most negative come first. OrderByDescending
        /// is stable, so ties keep their list order.
        /// </summary>
        private static List<KeyValuePair<T, List<decimal>>> GetSortedTop5List(List<KeyValuePair<T, List<decimal>>> fullEntityList, int agingBracket)
            {
            // Because Customer and Vendor have different semantics for credit vs. debit, need to order opposite
            if (typeof(T) == typeof(Customer))
                return fullEntityList.OrderByDescending(x => x.Value[agingBracket]).Take(5).ToList();
            else
                return fullEntityList.OrderByDescending(x => -x.Value[agingBracket]).Take(5).ToList();
            }

        private static dynamic GetAgingData(CommonDeleteRowsTransactionType transactionType, DateTime myDate)
            {
            dynamic retVal = null;

            switch (transactionType)
                {
                case CommonDeleteRowsTransactionType.PayableAccount:
                    retVal = Vendor.GetAllAgedPayables(myDate);
                    break;
                case CommonDeleteRowsTransactionType.ReceivableAccount:
                    retVal = Customer.GetAllAgedReceivables(myDate);
                    break;
                default:
                    // Only the payable and receivable types have aging sources. Any other value
                    // throws here, before any rows are built.
                    throw new Exception("Transaction Type not expected for GetAgingData.");
                }

            return retVal;
            }
        }
    }
