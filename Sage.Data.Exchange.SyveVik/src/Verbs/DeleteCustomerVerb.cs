/*
 * Deletes the customer whose key is the Guid given as the payload Id, by loading it and calling
 * Delete. No existence check is made, so the outcome for an unknown Id depends on the factory's
 * Load and on Delete.
 */
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{   
    public class DeleteCustomerVerb : EntityVerb<Customer, DeleteCustomerSupplierView>
    {
        public DeleteCustomerVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Delete Customer"; }
        }

        protected override string OnGetDescription()
        {
            return "Deletes a customer record";
        }

        protected override string OnGetVerb()
        {
            return "deletecustomer";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            // The payload Id must be in Guid format, otherwise new Guid throws before any load.
            var customerKey = EntityReference.Create<Customer>(new System.Guid(GetVerbView(json).Id));
            var customer = company.Factories.CustomerFactory.Load(customerKey);
            customer.Delete();
        } 
    }
}
