/*
 * Deletes a contact that belongs to a parent record. The parent is resolved from the payload's
 * link type and link id, and the contact is looked up in the parent's Contacts by the payload Id.
 * A contact that cannot be found is ignored without error. Otherwise the contact is marked for
 * deletion, and the deletion takes effect when the parent is saved.
 */
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class DeleteContactVerb : EntityVerb<Contact, DeleteContactView>
    {
        public DeleteContactVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Delete Contact"; }
        }

        protected override string OnGetDescription()
        {
            return "Deletes a contact record";
        }

        protected override string OnGetVerb()
        {
            return "deletecontact";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            var contactView = GetVerbView(json);

            // The parent is dynamic, so Contacts, GetItemByKey and Save are resolved at runtime.
            dynamic parent = ContactHelper.GetSage50ParentEntity(contactView.LinkType, contactView.LinkId, company);
            var contactKey = EntityReference.Create<Contact>(new System.Guid(contactView.Id));
            var contact = parent.Contacts.GetItemByKey(contactKey);
            if (contact == null)
            {
                return;
            }
            // Marking alone does not remove the contact; the parent's Save below applies it.
            contact.MarkForDeletion();
            parent.Save();
        }
    }
}
