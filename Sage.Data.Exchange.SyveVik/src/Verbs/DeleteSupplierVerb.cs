/*
 * Deletes the supplier (a Vendor) whose key is the Guid given as the payload Id, by loading it and
 * calling Delete. As with customers, the absence of a matching supplier is not checked here.
 */
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class DeleteSupplierVerb : EntityVerb<Vendor, DeleteCustomerSupplierView>
    {
        public DeleteSupplierVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Delete Supplier"; }
        }

        protected override string OnGetDescription()
        {
            return "Deletes a supplier record";
        }

        protected override string OnGetVerb()
        {
            return "deletesupplier";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            // The view is parsed only to read its Id, which must be in Guid format.
            var vendorKey = EntityReference.Create<Vendor>(new System.Guid(GetVerbView(json).Id));
            var vendor = company.Factories.VendorFactory.Load(vendorKey);
            vendor.Delete();
        }
    }
}
