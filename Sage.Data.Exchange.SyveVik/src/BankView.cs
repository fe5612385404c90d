/*
 * Flattens a bank Account into a JSON-serializable record with the same fields as AccountView plus
 * a type. The currency is always "USD", and the balance is the ending balance as of the current
 * date.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    public class BankView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("code")]
        public string Code { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("currency")]
        public string Currency { get { return "USD"; } }

        [JsonProperty("balance")]
        [Sensitive]
        public decimal Balance { get; private set; }

        [JsonProperty("type")]
        public string Type { get; private set; }

        public BankView(Account myAccount)
        {
            Id = myAccount.Key.Guid.ToString();
            Code = myAccount.ID;
            Description = myAccount.Description;
            Balance = AccountHelper.GetEndingBalanceHelper(myAccount, DateTime.Today);
            // The type is the text name of the account's Classification value.
            Type = myAccount.Classification.ToString();
        }
    }
}
