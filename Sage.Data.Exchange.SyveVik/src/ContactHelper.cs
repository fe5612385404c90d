/*
 * Copies the fields of a create-or-update contact view onto a Sage 50 API contact and, depending
 * on whether the contact belongs to a customer or a supplier, onto its parent record as well.
 * SetContactProperties is the entry point: it writes email, title and address directly, then hands
 * phones, name and email to private helpers that branch on the contact type. Each incoming value
 * passes through ContactValidation (SupplierValidation for a supplier's company name) and then
 * GetStringValue, so a null result is stored as an empty string. GetSage50ParentEntity loads the
 * customer or vendor that callers then pass back in as the dynamic parent entity.
 */
using System;
using Sage.Data.Exchange.Common;
using Sage.Zenvato.API;
using VerbsModel = Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// API Contact object helper functions.
    /// </summary>
    public static class ContactHelper
    {
        /// <summary>
        /// Gets the URL of the website or an empty string.
        /// </summary>
        /// <param name="parentEntity"></param>
        /// <returns></returns>
        public static string GetWebSiteURL(dynamic parentEntity)
        {
            // The catch covers only UriFormatException from a malformed address; other failures,
            // such as a parent object with no WebSiteURL member, still propagate.
            try
            {
                // Format using a UriBuilder: full path, no port, HTTPS.
                if (string.IsNullOrEmpty(parentEntity.WebSiteURL))
                    return string.Empty;
                // UriBuilder accepts a string without a scheme. The scheme is then forced to HTTPS
                // and Port -1 drops any explicit port, so a host and path given with port 8080
                // comes back as an https URI with the same host and path and no port.
                return new UriBuilder(parentEntity.WebSiteURL)
                {
                    Scheme = Uri.UriSchemeHttps,
                    Port = -1 // default
                }.Uri.ToString();
            }
            catch (UriFormatException)
            { 
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets the properties on a Sage 50 API contact.
        /// </summary>
        /// <param name="myContact"></param>
        /// <param name="contactType"></param>
        /// <param name="contactParentEntity"></param>
        /// <param name="verbView"></param>
        /// <param name="updateOperation"></param>
        public static void SetContactProperties(Sage.Zenvato.API.Contact myContact, string contactType, dynamic contactParentEntity, CreateUpdateContactView verbView, bool updateOperation=false)
        {   
            // The contact email is assigned here whatever the view holds; SetEmailProperty below
            // skips a null email, so in that case this line alone decides the contact's email.
            myContact.Email = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_EMAIL, verbView.Email));
            myContact.Title = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_TITLE, verbView.Title));            
            myContact.Address.Address1 = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_ADDR_1, verbView.Street1));            
            myContact.Address.Address2 = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_ADDR_2, verbView.Street2));
            myContact.Address.City = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_CITY, verbView.City));
            myContact.Address.State = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_STATE, verbView.State));
            myContact.Address.Zip = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_ZIP, verbView.Zip));
            myContact.Address.Country = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_COUNTRY, verbView.Country));

            // Phones and email are also written through the dynamic parent entity, so
            // contactParentEntity must be the Customer or Vendor matching contactType, as returned
            // by GetSage50ParentEntity, or the casts and dynamic member accesses fail at run time.
            SetPhoneNumbers(contactParentEntity, contactType, myContact, verbView.PhoneNumber0, verbView.PhoneNumber1);
            // SetNameProperties runs after the address lines above because its last-name fallback
            // checks Address.Address1; calling it earlier would test the old address.
            SetNameProperties(contactType, myContact, verbView.Name, contactParentEntity, updateOperation);
            SetEmailProperty(contactParentEntity, contactType, myContact, verbView.Email);
        }

        /// <summary>
        /// Gets the Sage 50 parent entity (customer or vendor).
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="linkId"></param>
        /// <param name="company"></param>
        /// <returns></returns>
        public static dynamic GetSage50ParentEntity(string entityType, string linkId, Sage.Zenvato.API.Company company)
        {
            dynamic sage50ParentEntity = null;
            // The match here is exact and case-sensitive, unlike the helpers below that lower-case
            // the type, so "Customer" is rejected with ArgumentException.
            switch (entityType)
            {
                case "customer":
                    // new Guid throws FormatException when linkId is not a well-formed GUID and
                    // ArgumentNullException when it is null.
                    var customerReference = EntityReference.Create<Customer>(new Guid(linkId));
                    sage50ParentEntity = company.Factories.CustomerFactory.Load(customerReference);
                    break;
                case "supplier":
                    // A "supplier" is represented in Sage 50 by a Vendor, loaded through the
                    // vendor factory.
                    var vendorReference = EntityReference.Create<Vendor>(new Guid(linkId));
                    sage50ParentEntity = company.Factories.VendorFactory.Load(vendorReference);
                    break;
                default:
                    throw new ArgumentException("Unknown contact type " + entityType);
            }
            return sage50ParentEntity;
        }

        /// <summary>
        /// Sets the email properties on the Sage 50 contact.
        /// </summary>
        /// <param name="parentEntity"></param>
        /// <param name="contactType"></param>
        /// <param name="contact"></param>
        /// <param name="email"></param>
        private static void SetEmailProperty(dynamic parentEntity, string contactType, Sage.Zenvato.API.Contact contact, object email)
        {
            // A null email leaves both the contact and the parent unchanged here.
            if (email == null)
                return;
            // ToLower makes the match case-insensitive; a null contactType throws
            // NullReferenceException before the default branch is reached.
            switch (contactType.ToLower())
            {
                case "customer":
                    {
                        contact.Email = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_EMAIL, email));
                        // Only the primary contact's email is mirrored onto the customer record.
                        if (contact.IsPrimaryContact)
                            parentEntity.Email = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_EMAIL, email));
                        break;
                    }
                case "supplier":
                    {
                        // For a supplier only the vendor record's email is set; the contact's
                        // email from SetContactProperties is left as it is.
                        parentEntity.Email = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_EMAIL, email));
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown contact type " + contactType);
                    }
            }
        }

        /// <summary>
        /// Sets the phone numbers on the Sage 50 contact.
        /// </summary>
        /// <param name="parentEntity"></param>
        /// <param name="contactType"></param>
        /// <param name="contact"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="otherPhoneNumber"></param>
        private static void SetPhoneNumbers(dynamic parentEntity, string contactType, Sage.Zenvato.API.Contact contact, object phoneNumber, object otherPhoneNumber)
        {
            // Both numbers are validated once up front, so the contact and the parent receive
            // identical values.
            object phone1 = ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_PHONE_1, phoneNumber);
            object phone2 = ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_PHONE_2, otherPhoneNumber);
            switch (contactType.ToLower())
            {
                case "customer":
                    {
                        // Index 0 takes the view's first number and index 1 the second, both on
                        // the contact and, for the primary contact, on the customer.
                        contact.PhoneNumbers[0].Number = GetStringValue(phone1);
                        contact.PhoneNumbers[1].Number = GetStringValue(phone2);
                        if (contact.IsPrimaryContact)
                        {
                            ((Customer)parentEntity).PhoneNumbers[0].Number = GetStringValue(phone1);
                            ((Customer)parentEntity).PhoneNumbers[1].Number = GetStringValue(phone2);
                        }
                        break;
                    }
                // For a supplier the numbers go only to the vendor record and the contact's own
                // phone entries are not touched; the cast fails at run time if the parent is not a
                // Vendor.
                case "supplier":
                    {
                        ((Vendor)parentEntity).PhoneNumbers[0].Number = GetStringValue(phone1);
                        ((Vendor)parentEntity).PhoneNumbers[1].Number = GetStringValue(phone2);
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown contact type " + contactType);
                    }
            }
        }

        /// <summary>
        /// Sets the property names of a contact.
        /// </summary>
        /// <param name="contactType"></param>
        /// <param name="contact"></param>
        /// <param name="name"></param>
        /// <param name="parentEntity"></param>
        /// <param name="updateOperation"></param>
        private static void SetNameProperties(string contactType, Sage.Zenvato.API.Contact contact, string name, dynamic parentEntity, bool updateOperation)
        {
            // A null or empty name skips all name handling, including the last-name fallback at
            // the end.
            if (string.IsNullOrEmpty(name))
                return;
            StandardNameParser fullnameParser = new StandardNameParser();
            fullnameParser.Parse(name);
            // The rebuilt name keeps the contact's existing prefix, middle initial and suffix and
            // takes only the first and last name from the parsed input.
            StandardNameParser componentNameParser = new StandardNameParser(contact.Prefix, fullnameParser.FirstName, contact.MiddleInitial, fullnameParser.LastName, contact.Suffix);

            // Both operands are bool, so the non-short-circuit & gives the same result as &&. For
            // a supplier update the name goes onto the vendor record and the contact's name fields
            // stay as they were.
            if (string.Compare(contactType, "Supplier", true) == 0 & updateOperation)
            {
                StandardNameParser existingFullnameParser = new StandardNameParser();
                existingFullnameParser.Parse(parentEntity.Name);
                // The vendor name is rewritten only when the parsed first or last name differs
                // ignoring case, so a change that only alters letter case leaves it as it was.
                if (string.Compare(existingFullnameParser.FirstName, fullnameParser.FirstName, true) != 0
                    || string.Compare(existingFullnameParser.LastName, fullnameParser.LastName, true) != 0)
                {
                    // The new name is validated against the supplier company-name rule, not the
                    // contact name rules.
                    parentEntity.Name = GetStringValue(SupplierValidation.GetValidatedPropertyValue(SupplierValidation.PROP_NAME_COMPANY_NAME, fullnameParser.GetFullName()));
                }
            }
            else if (string.Compare(contactType, "Supplier", true) == 0 && componentNameParser.GetFullName().Length > ContactValidation.LENGTH_NAME_MAX)
            {
                // When the rebuilt supplier name is longer than LENGTH_NAME_MAX, middle initial
                // and suffix are dropped to shorten it, and prefix, first and last name are
                // validated as usual.
                contact.MiddleInitial = string.Empty;
                contact.Suffix = string.Empty;
                contact.Prefix = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_PREFIX, componentNameParser.Prefix));
                contact.FirstName = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_FIRST, componentNameParser.FirstName));
                contact.LastName = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_LAST, componentNameParser.LastName));
            }
            else
            {
                // The normal path writes all five parts, each through its own validation rule.
                contact.Prefix = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_PREFIX, componentNameParser.Prefix));
                contact.FirstName = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_FIRST, componentNameParser.FirstName));
                contact.MiddleInitial = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_MIDDLE_INITIAL, componentNameParser.MiddleInitial));
                contact.LastName = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_LAST, componentNameParser.LastName));
                contact.Suffix = GetStringValue(ContactValidation.GetValidatedPropertyValue(ContactValidation.PROP_NAME_SUFFIX, componentNameParser.Suffix));
            }

            // This runs after every branch above, including the supplier-update branch. Example:
            // if FirstName is "Ana" and LastName is empty, with no company name and no Address1,
            // LastName becomes "Ana".
            if (string.IsNullOrEmpty(contact.LastName)
                && string.IsNullOrEmpty(contact.CompanyName)
                && string.IsNullOrEmpty(contact.Address.Address1)
                )
            {
                // Fall back to the first name when there is no last name, company name or address.
                contact.LastName = contact.FirstName;
            }
        }

        /// <summary>
        /// Gets an empty string or the given object as a string.
        /// </summary>
        /// <param name="myObject"></param>
        /// <returns></returns>
        private static string GetStringValue(object myObject)
        {
            // The cast needs a string or null; any other type throws InvalidCastException, so the
            // validation calls feeding this must return strings.
            return myObject == null ? string.Empty : (string)myObject;
        }
    }
}
