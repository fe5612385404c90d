using Newtonsoft.Json;
using System;
using System.Linq;
using System.Globalization;

namespace Sage.Data.Exchange.SyveVik
{
    public class PeriodView
    {
        protected const string DATE_FORMAT_STRING = "yyyy-MM-dd HH:mm:ssZ";

        /// <summary>
        /// Id as dictated by spec used for Period Collections (string)
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; private set; }

        /// <summary>
        /// Formatted as 'Month Number, Month Name Year', or 'Financial Year Year' for a summary period (string)
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; private set; }

        /// <summary>
        /// StartDate
        /// </summary>
        [JsonProperty("start")]
        public string StartDate { get; private set; }

        /// <summary>
        /// EndDate
        /// </summary>
        [JsonProperty("end")]
        public string EndDate { get; private set; }

        /// <summary>
        /// Financial year shortcut
        /// </summary>
        [JsonIgnore]
        public int FinancialYear { get; private set; }

        /// <summary>
        /// Is a summary period
        /// </summary>
        [JsonIgnore]
        public bool IsSummaryPeriod { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="from">Start of the period</param>
        /// <param name="to">End of the period</param>
        /// <param name="financialYear">Financial year the period belongs to</param>
        /// <param name="periodCount">Number of the period; below 1 for a summary period</param>
        public PeriodView(DateTime from, DateTime to, int financialYear, int periodCount)
        {
            this.StartDate = from.ToString(DATE_FORMAT_STRING);
            this.EndDate = to.ToString(DATE_FORMAT_STRING);
            this.Id = $"({financialYear},{periodCount})";
            this.IsSummaryPeriod = periodCount < 1;
            this.FinancialYear = financialYear;
            this.Name = GetPeriodName(from, to, periodCount);
        }

        /// <summary>
        /// Get the start date of a period
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetStartDate()
        {
            return DateTime.ParseExact(this.StartDate, PeriodView.DATE_FORMAT_STRING, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Get the end date of a period
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetEndDate()
        {
            return DateTime.ParseExact(this.EndDate, PeriodView.DATE_FORMAT_STRING, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Get the end date of a period (or todays date if after)
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetEndDateOrToday()
        {
            if (GetEndDate() > DateTime.Today)
            {
                return DateTime.Today;
            }
            return GetEndDate();
        }

        private string GetPeriodName(DateTime from, DateTime to, int periodCount)
        {
            if (IsSummaryPeriod)
            {
                return $"Financial Year {FinancialYear.ToString()}";
            }

            var monthName = from.ToString("MMMM");
            return $"Month {periodCount}, {monthName} {FinancialYear}";
        }
    }
}
