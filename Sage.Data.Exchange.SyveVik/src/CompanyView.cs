/*
 * Wraps a Company as a JSON-serializable record whose id and name both come from its
 * CompanyIdentifier. The base currency is always "USD" and the extension properties are always
 * null.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    public class CompanyView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("baseCurrency")]
        public string BaseCurrency { get { return "USD"; } }

        [JsonProperty("extensionProperties")]
        public object ExtensionProperties { get { return null; } }

        public CompanyView(Company myCompany)
        {
            Id = myCompany.CompanyIdentifier.Guid.ToString();
            Name = myCompany.CompanyIdentifier.CompanyName;
        }
    }
}
