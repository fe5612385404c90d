/*
 * Summarizes the total overdue amount for one aging category in one period as a JSON-serializable
 * row. Month is the period end's year and zero-padded month, and Period is "Over" followed by the
 * category. The Id joins both values, so each month and category pair gets its own key.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API.Entities;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    public class PayableReceivableView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("month")]
        public string Month { get; private set; }

        [JsonProperty("period")]
        public string Period { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("overdue")]
        public decimal Overdue { get; private set; }

        [JsonProperty("schema")]
        public string Schema { get { return string.Empty; } }

        [JsonProperty("extensionProperties")]
        public object ExtensionProperties { get { return null; } }

        public PayableReceivableView(PeriodView period, int overDueCategory,
                                     List<AgeDefinition> ageDefinition, decimal totalOverDue)
        {
            Month = period.GetEndDate().Year + "-" + period.GetEndDate().ToString("MM");
            Period = "Over" + overDueCategory;
            // overDueCategory must be a valid index into ageDefinition.
            Description = ageDefinition[overDueCategory].Label;
            Overdue = totalOverDue;
            // For example, category 2 gives an id of the form "(yyyy-MM,Over2)".
            Id = "(" + Month + "," + Period + ")";
        }
    }
}
