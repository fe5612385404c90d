/*
 * Builds one actuals record for an account over a financial year. The constructor uses the first
 * summary period in the list for the record id, for its period id and for the year's opening
 * balance. Every non-summary period then adds its ending balance minus its beginning balance. The
 * period values are serialised into a string property, so they appear as a nested JSON string
 * rather than an array when the record is serialised.
 */
using Sage.Zenvato.API;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Data.Exchange.SyveVik
{
    public class PeriodValue
    {
        [JsonProperty("periodId")]
        public string PeriodId { get; set; }

        [JsonProperty("value")]
        public decimal Value { get; set; }
    }

    public class AccountGroupItem
    {
        public string id { get; private set; }
        public string type { get; private set; }

        public AccountGroupItem(string accountNumber)
        {
            id = accountNumber;
            type = @"account";
        }
    }

    public class ActualView
    {
        #region Properties
        [JsonProperty("id")]
        public string Id { get; private set; }
        [JsonProperty("linkId")]
        public string LinkId { get; private set; }
        [JsonProperty("periodId")]
        public string PeriodId { get; private set; }
        [JsonProperty("linkType")]
        public string LinkType { get { return "account"; } }
        [JsonProperty("periodValues")]
        public string PeriodValues { get; private set; }
        #endregion

        #region Constructor
        public ActualView(Account myAccount, List<PeriodView> accountingPeriodList)
        {
            // The list must hold a period flagged as summary. Otherwise FirstOrDefault returns
            // null, and reading FinancialYear from it throws.
            Id = myAccount.ID + "-" + accountingPeriodList.FirstOrDefault(x => x.IsSummaryPeriod == true).FinancialYear;
            LinkId = myAccount.Key.Guid.ToString();
            PeriodId = accountingPeriodList.FirstOrDefault(x => x.IsSummaryPeriod == true).Id;
            PeriodValues = GetPeriodValues(myAccount, accountingPeriodList);
        }
        #endregion

        #region Private Methods
        private string GetPeriodValues(Account myAccount, List<PeriodView> accountingPeriodList)
        {
            var periodValues = new List<PeriodValue>();

            PeriodView summaryPeriod = accountingPeriodList.FirstOrDefault(x => x.IsSummaryPeriod == true);
            periodValues.Add(new PeriodValue() { PeriodId = summaryPeriod.Id, Value = myAccount.GetBeginningBalance(summaryPeriod.GetStartDate()) });

            // Each period's value is its movement: a beginning balance of 100 and an ending
            // balance of 250 give 150. The summary period is skipped here because it already holds
            // the opening balance.
            foreach (var period in accountingPeriodList.Where(x => x.IsSummaryPeriod == false).ToList())
            {
                periodValues.Add(new PeriodValue() { PeriodId = period.Id, Value = myAccount.GetEndingBalance(period.GetEndDate()) - myAccount.GetBeginningBalance(period.GetStartDate()) });
            }

            return JsonConvert.SerializeObject(periodValues);
        }
        #endregion
    }
}
