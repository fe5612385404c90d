/*
 * Names a contact to delete by Id, with LinkId and LinkType for the record it belongs to.
 */
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class DeleteContactView
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("linkId")]
        public string LinkId { get; set; }

        [JsonProperty("linkType")]
        public string LinkType { get; set; }
    }
}
