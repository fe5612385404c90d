/*
 * Holds the fields for creating a customer or supplier; Newtonsoft maps each property to the key
 * in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class CreateCustomerSupplierView
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("social.website")]
        public string Email { get; set; }
    }
}
