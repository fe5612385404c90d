/*
 * Updates an existing customer. It loads the customer by the Guid given as the payload Id,
 * reapplies the view's properties through the same helper used at creation, and saves. No bill-to
 * contact step or duplicate handling is done here.
 */
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{   
    public class UpdateCustomerVerb :  EntityVerb<Customer,UpdateCustomerSupplierView>
    {
        public UpdateCustomerVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Update Customer";}
        }

        protected override string OnGetDescription()
        {
            return "Updates a customer record";
        }

        protected override string OnGetVerb()
        {
            return "patchcustomer";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            var customerView = GetVerbView(json);
            var customerKey = EntityReference.Create<Customer>(new System.Guid(customerView.Id));
            var customer = company.Factories.CustomerFactory.Load(customerKey);
            // The update view goes through the same SetProperties helper as the create view.
            CustomerSupplierHelper.SetProperties(customer, customerView);
            customer.Save();
        }
    }
}
