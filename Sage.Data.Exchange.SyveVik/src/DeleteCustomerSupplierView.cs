/*
 * Carries only the Id of the customer or supplier to delete.
 */
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class DeleteCustomerSupplierView
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
