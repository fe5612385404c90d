using System;
using System.Collections.Generic;
using System.Linq;
 
namespace Sage.Data.Exchange.SyveVik
{
    public static class PeriodHelper
    {
        public static List<PeriodView> GetPeriodList(Zenvato.API.Company company, DateTime asOfDate)
        {
            return GetFullList(company, false)
                .Where(x => x.GetStartDate() <= asOfDate)
                .ToList();
        }

        public static List<PeriodView> GetLastYearPeriodList(Zenvato.API.Company company)
        {
            // можно использовать DateTime.UtcNow.Date, но пока нет достоверного способа получения часового пояса для датасета.
            var today = DateTime.Today;
            return GetPeriodList(company, today)
                .Where(x => x.GetStartDate() > today.AddYears(-1))
                .ToList();
        }

        public static List<PeriodView> GetFullList(Zenvato.API.Company company, bool includeSummary = true)
        {
            var periodCount = 0;
            // PeriodView start date
            var periodViewFrom = DateTime.MinValue;
            // PeriodView end date
            var periodViewTo = DateTime.MinValue;
            var periodViewCurrentYear = -1;
            var periods = company.Defaults.GeneralLedger.AccountingPeriods;
            var result = new List<PeriodView>();

            // обработка последнего элемента массива
            for (var i = 0; i <= periods.Count; i++)
            {
                if (i < periods.Count && periods[i].From != DateTime.MinValue)
                {
                    // нормальный период бухгалтерского учета
                    periodCount++;

                    // начало или начало следующего PeriodView (нового года)
                    if (periodViewFrom == DateTime.MinValue)
                    {
                        periodViewFrom = periods[i].From;

                        var j = i;
                        while (j < periods.Count && periods[j].From != DateTime.MinValue) j++;
                        j--;
                        periodViewCurrentYear = periods[j].To.Year;
                    }

                    // окончание в том числе последнего PeriodView
                    periodViewTo = periods[i].To;
                    result.Add(new PeriodView(periods[i].From, periods[i].To, periodViewCurrentYear, periodCount));
                }
                else
                {
                    // конец PeriodView (в том числе последнего) или периодов бух. учета
                    if (periodViewTo != DateTime.MinValue)
                    {
                        // конец PeriodView
                        periodCount = 0;
                        result.Add(new PeriodView(periodViewFrom, periodViewTo, periodViewCurrentYear, periodCount));

                        // подготовка начальных данных для следующего PeriodView (нового года)
                        periodViewFrom = DateTime.MinValue;
                        periodViewTo = DateTime.MinValue;
                        periodViewCurrentYear = -1;
                    }
                }
            }
            if (!includeSummary)
            {
                return result.Where(x => !x.IsSummaryPeriod).ToList();
            }
            return result;
        }
    }
}
