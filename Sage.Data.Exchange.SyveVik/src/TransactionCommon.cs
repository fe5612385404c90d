/*
 * Wraps a list of tax id and amount pairs, built from one pair or parsed from a JSON array, and
 * turns it back into JSON; Amount reads and writes only the first entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class TaxAmountsSerializer
    {
        private List<TaxAmount> TaxAmountsList = new List<TaxAmount>();

        public TaxAmountsSerializer(string taxId, decimal amount)
        {
            TaxAmountsList.Add(new TaxAmount()
            {
                TaxId = taxId,
                Amount = amount
            });
        }

        public TaxAmountsSerializer(string taxAmountObject)
        {
            TaxAmountsList = JsonConvert.DeserializeObject<List<TaxAmount>>(taxAmountObject);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(TaxAmountsList);
        }

        public decimal Amount
        {
            // Index 0 must exist: an empty JSON array makes this throw
            // ArgumentOutOfRangeException, and a JSON null leaves the list itself null.
            get { return TaxAmountsList[0].Amount; }
            set { TaxAmountsList[0].Amount = value; }
        }
    }

    class TaxAmount
    {
        [JsonProperty("taxId")]
        public string TaxId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
