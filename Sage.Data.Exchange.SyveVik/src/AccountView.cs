/*
 * Flattens an Account into a JSON-serializable record with the key's GUID as id, the account ID as
 * code, its description, a currency that is always "USD", and the ending balance.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    public class AccountView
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

        public AccountView(Account myAccount)
        {
            Id = myAccount.Key.Guid.ToString();
            Code = myAccount.ID;
            Description = myAccount.Description;
            // The balance is taken as of the current date when the view is built, not for any
            // reporting period.
            Balance = AccountHelper.GetEndingBalanceHelper(myAccount, DateTime.Today);
        }
    }
}
