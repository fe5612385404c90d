/*
 * Holds the fields for creating or updating a contact that is tied to another record through
 * LinkId and LinkType; Newtonsoft serializes each property under its attribute key.
 */
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class CreateUpdateContactView
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("linkId")]
        public string LinkId { get; set; }

        [JsonProperty("linkType")]
        public string LinkType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("jobRole")]
        public string Title { get; set; }

        /// <summary>
        /// Newtonsoft treats a dotted name such as address.street1 as one literal flat key, so
        /// these address fields are written side by side and not inside a nested address object.
        /// </summary>
        [JsonProperty("address.street1")]
        public string Street1 { get; set; }

        [JsonProperty("address.street2")]
        public string Street2 { get; set; }

        [JsonProperty("address.city")]
        public string City { get; set; }

        [JsonProperty("address.region")]
        public string State { get; set; }

        [JsonProperty("address.postCode")]
        public string Zip { get; set; }

        [JsonProperty("address.country")]
        public string Country { get; set; }

        [JsonProperty("telephone")]
        public string PhoneNumber0 { get; set; }

        [JsonProperty("otherTelephone")]
        public string PhoneNumber1 { get; set; }
    }
}
