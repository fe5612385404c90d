/*
 * Builds a read-only JSON view of a contact that belongs to a customer or a supplier. Each
 * constructor first records which parent the contact is linked to, by type and key, and then calls
 * Initialize to copy the contact's own fields. Setters are private, so a view is fixed once it is
 * built. The supplier version then replaces the contact's email with the supplier's.
 */
using Newtonsoft.Json;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    public class ContactView
    {
        /// <summary>
        /// HH gives a 24-hour clock. This format is used only for LastModified.
        /// </summary>
        protected const string DATE_FORMAT_STRING = "yyyy-MM-dd HH:mm:ssZ";

        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("linkId")]
        public string LinkId { get; private set; }

        [JsonProperty("linkType")]
        public string LinkType { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("email")]
        public string Email { get; private set; }

        [JsonProperty("jobRole")]
        public string JobRole { get; private set; }

        [JsonProperty("type")]
        public string ContactType { get; private set; }

        /// <summary>
        /// Newtonsoft writes these dotted names as flat keys such as "address.street1", not as a
        /// nested address object.
        /// </summary>
        [JsonProperty("address.street1")]
        public string Street1 { get; private set; }

        [JsonProperty("address.street2")]
        public string Street2 { get; private set; }

        [JsonProperty("address.city")]
        public string City { get; private set; }

        [JsonProperty("address.region")]
        public string Region { get; private set; }

        [JsonProperty("address.postCode")]
        public string PostCode { get; private set; }

        [JsonProperty("address.country")]
        public string Country { get; private set; }

        [JsonProperty("telephone")]
        public string Telephone { get; private set; }

        [JsonProperty("otherTelephone")]
        public string OtherTelephone { get; private set; }

        [JsonProperty("lastModified")]
        public string LastModified { get; private set; }
        #region constructors
        public ContactView(Customer customer, Contact myContact)
        {
            // The parent's key Guid becomes LinkId, so a reader can find the contact's customer or
            // supplier.
            LinkType = "customer";
            LinkId = customer.Key.Guid.ToString();
            Initialize(myContact);
        }

        public ContactView(Vendor vendor, Contact myContact)
        {
            LinkType = "supplier";
            LinkId = vendor.Key.Guid.ToString();
            Initialize(myContact);
            // This must come after Initialize, which sets Email from the contact. Swapping the two
            // lines would lose the supplier's email.
            Email = vendor.Email;
        }

        private void Initialize(Contact myContact)
        {
            Id = myContact.Key.Guid.ToString();
            Name = GetName(myContact);
            Email = myContact.Email;
            JobRole = myContact.Title;
            ContactType = GetContactType(myContact);
            Street1 = myContact.Address.Address1;
            Street2 = myContact.Address.Address2;
            City = myContact.Address.City;
            Region = myContact.Address.State;
            PostCode = myContact.Address.Zip;
            Country = myContact.Address.Country;
            // PhoneNumbers must hold at least two entries, or the index throws.
            Telephone = myContact.PhoneNumbers[0].Number;
            OtherTelephone = myContact.PhoneNumbers[1].Number;
            LastModified = myContact.LastSavedAt.ToString(DATE_FORMAT_STRING);
        }
        #endregion
        private string GetContactType(Contact myContact)
        {
            // A primary contact gives "Primary". Any other contact gives "Standard".
            if (myContact.IsPrimaryContact) { return "Primary"; }
            return "Standard";
        }

        public string GetName(Contact contact)
        {
            // "Ann" and "Lee" give "Ann Lee". A null part counts as empty, so two nulls give " ".
            return contact.FirstName + " " + contact.LastName;
        }
    }
}
