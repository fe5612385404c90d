/*
 * Represents a sales tax code in the JSON shape used here. The parameterless constructor builds a
 * fixed no-tax entry; the other copies an API tax code, taking its Id from the Guid of the code's
 * key reference.
 */
using System;

using Sage.Data.Exchange.Model;

using Newtonsoft.Json;

namespace Sage.Data.Exchange.SyveVik
{
    public class SalesTaxCodeView
    {
        [JsonIgnore]
        public static readonly string NO_TAX_ID = "NoTax";

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("taxRate")]
        public decimal TaxRate { get; set; }

        public SalesTaxCodeView()
        {
            Id = NO_TAX_ID;
            Code = NO_TAX_ID;
            Description = "No Tax";
            TaxRate = Decimal.Zero;
        }

        public SalesTaxCodeView(Sage.Zenvato.API.SalesTaxCode salesTaxCode)
        {
            // The cast requires Key to be an EntityReference; any other key type throws
            // InvalidCastException here.
            Id = ((Sage.Zenvato.API.EntityReference)salesTaxCode.Key).Guid.ToString();
            Code = salesTaxCode.ID;
            Description = salesTaxCode.Description;
            TaxRate = Decimal.Zero;
        }

    } // End of Class

} // End of Namespace
