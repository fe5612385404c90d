/*
 * Builds a read-only, JSON-serializable profit-and-loss line from one of five categories and an
 * amount. The constructor derives the id, code and description from the category: the id is the
 * enum name, the code differs from it only for NetProfit, and the description comes from a fixed
 * lookup. Schema and ExtensionProperties always return an empty string and null.
 */
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class ProfitLossView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("code")]
        public string Code { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("amount")]
        public decimal Amount { get; private set; }

        [JsonProperty("schema")]
        public string Schema
        {
            get 
            {
                return string.Empty; 
            }
        }

        [JsonProperty("extensionProperties")]
        public object ExtensionProperties
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Amount is stored as given, with no rounding or sign check.
        /// </summary>
        public ProfitLossView(ProfitLossType type, decimal amount)
        {
            Id = type.ToString();
            Code = GetCode(type);
            Description = GetDescription(type);
            Amount = amount;
        }

        public enum ProfitLossType
        {
            Income,
            Expenses,
            NetProfit,
            Receivables,
            Payables
        }

        private static string GetCode(ProfitLossType type)
        {
            // Only NetProfit gets a code that differs from its enum name ("Net Profit", with a
            // space). Every other type returns its name, so Income gives "Income".
            if (type == ProfitLossType.NetProfit)
            {
                return "Net Profit";
            }

            return type.ToString();
        }

        private static string GetDescription(ProfitLossType type)
        {
            string value = string.Empty;

            switch (type)
            {
                case ProfitLossType.Income:
                    value = "Total Revenues";
                    break;
                case ProfitLossType.Expenses:
                    value = "Expense";
                    break;
                case ProfitLossType.NetProfit:
                    value = "Net Income";
                    break;
                case ProfitLossType.Receivables:
                    value = "Receivables";
                    break;
                case ProfitLossType.Payables:
                    value = "Payables";
                    break;
                // This branch runs only for a value cast from an integer outside the five members,
                // such as (ProfitLossType)7. The id and code are then "7".
                default:
                    value = "Unknown";
                    break;
            }
            return value;
        }
    }
}
