/*
 * Describes one transaction as exchanged in JSON: links to its owner record, dates, currency,
 * parties, amounts, the first tax entry and who originated it.
 */
using System;
using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class TransactionVerbView
    {
        [JsonProperty("linkId")]
        public string LinkId { get; set; }

        [JsonProperty("linkType")]
        public string LinkType { get; set; }

        /// <summary>
        /// DateTime is a value type, so an unset date serializes as DateTime.MinValue rather than
        /// being left out.
        /// </summary>
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("dueDate")]
        public DateTime DueDate { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("supplierId")]
        public string SupplierId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("lastModified")]
        public DateTime LastModified { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("divisionId")]
        public string DivisionId { get; set; }

        /// <summary>
        /// TransactionValidation caps properties named Reference and Description at 20 and 160
        /// characters.
        /// </summary>
        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("netAmount")]
        public decimal NetAmount { get; set; }

        /// <summary>
        /// Newtonsoft takes these bracketed names as literal flat keys, so only one tax entry fits
        /// here, unlike the list that TaxAmountsSerializer handles.
        /// </summary>
        [JsonProperty("taxAmounts[0].taxId")]
        public string TaxId { get; set; }
        [JsonProperty("taxAmounts[0].amount")]
        public string TaxAmount { get; set; }

        [JsonProperty("originatorType")]
        public string OriginatorType { get; set; }

        [JsonProperty("originatorId")]
        public string OriginatorId { get; set; }
    }
}
