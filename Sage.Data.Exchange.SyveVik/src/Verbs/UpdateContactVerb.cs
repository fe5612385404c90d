/*
 * Updates a contact that belongs to a parent record. The parent is resolved from the payload's
 * link type and link id, and the contact is found in the parent's Contacts by the payload Id.
 * Unlike the delete verb, a missing contact raises an exception with the resource message. The
 * properties are applied through the contact helper, and the parent is then saved.
 */
using System;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik.Properties;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class UpdateContactVerb : EntityVerb<Contact, CreateUpdateContactView>
    {
        public UpdateContactVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Update Contact"; }
        }

        protected override string OnGetDescription()
        {
            return "Updates a contact record";
        }

        protected override string OnGetVerb()
        {
            return "patchcontact";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company,
                                            Newtonsoft.Json.Linq.JObject json)
        {
            var contactView = GetVerbView(json);

            string linkType = contactView.LinkType;
            // The parent is dynamic, so its members are bound at runtime, and linkType is reused
            // below when the properties are set.
            dynamic parent = ContactHelper.GetSage50ParentEntity(linkType, contactView.LinkId, company);

            var contactKey = EntityReference.Create<Contact>(new Guid(contactView.Id));
            Contact contact = parent.Contacts.GetItemByKey(contactKey);
            if (contact == null)
            {
                throw new Exception(Resources.ContactNotFoundForUpdate);
            }

            // The helper receives the parent and link type as well as the contact and view, with
            // the final flag passed as true.
            ContactHelper.SetContactProperties(contact, linkType, parent, contactView, true);

            // The changes are persisted through the parent, not the contact itself.
            parent.Save();
        }
    }
}
