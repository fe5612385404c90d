/*
 * Carries the Id of a customer or supplier to update, plus the value sent under social.website.
 */
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class UpdateCustomerSupplierView
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        //The email address
        [JsonProperty("social.website")]
        public string Email { get; set; }
    }
}
