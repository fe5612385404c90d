/*
 * Updates an existing supplier (a Vendor). It loads the vendor by the Guid given as the payload
 * Id, reapplies the view's properties through the shared customer and supplier helper, and saves.
 */
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class UpdateSupplierVerb :  EntityVerb<Vendor,UpdateCustomerSupplierView>
    {
        public UpdateSupplierVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Update Supplier";}
        }

        protected override string OnGetDescription()
        {
            return "Updates a supplier record";
        }

        protected override string OnGetVerb()
        {
            return "patchsupplier";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            var supplierView = GetVerbView(json);
            var supplierKey = EntityReference.Create<Vendor>(new System.Guid(supplierView.Id));
            var supplier = company.Factories.VendorFactory.Load(supplierKey);
            // The vendor must already exist; no creation or fallback happens if it is missing.
            CustomerSupplierHelper.SetProperties(supplier, supplierView);
            supplier.Save();
        }
    }
}
