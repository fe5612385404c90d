/*
 * Handles the "postcontact" verb. The payload is flattened into a CreateUpdateContactView, the
 * parent customer or supplier is found by the link type and id, and a new contact is added to it
 * and saved through the parent. The link id is first looked up in the GUID mappings that ApplyVerb
 * creates before calling OnApplyVerb.
 */
using System;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class CreateContactVerb : EntityVerb<Contact, CreateUpdateContactView>
    {
        public CreateContactVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Create Contact"; }
        }

        protected override string OnGetDescription()
        {
            return "Creates a new contact record";
        }

        protected override string OnGetVerb()
        {
            return "postcontact";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            var contactView = GetVerbView(json);

            // The parent may have been created by an earlier verb under the id it had there.
            Guid parentGuid = GuidMappings.PopEntry(new Guid(contactView.LinkId));
            // Guid.Empty means there is no mapping, so the id is used as sent; otherwise the
            // mapped key is used.
            string linkId = parentGuid == Guid.Empty ? contactView.LinkId : parentGuid.ToString();
            // The parent is dynamic, so Contacts and Save are bound at run time against whichever
            // entity the link type selects.
            dynamic parent = ContactHelper.GetSage50ParentEntity(contactView.LinkType, linkId, company);

            var contact = new Contact();
            ContactHelper.SetContactProperties(contact, contactView.LinkType, parent, contactView);
            parent.Contacts.Add(contact);
            parent.Save();
            // The key is read after the parent's save.
            context.LastCreatedId = contact.Key.Guid;
        }
    }
}
