/*
 * Creates a supplier (a Vendor) from the posted payload. It fills the vendor from the view through
 * the same helper that customers use, saves it, records its key as the context's last created id
 * and maps the payload Id to that key. It has no duplicate-key handling and no bill-to contact
 * step, so any exception from Save propagates.
 */
using System;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class CreateSupplierVerb : EntityVerb<Vendor, CreateCustomerSupplierView>
    {
        public CreateSupplierVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Create Supplier";}
        }

        protected override string OnGetDescription()
        {
            return "Creates a new supplier record";
        }

        protected override string OnGetVerb()
        {
            return ("postsupplier");
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            var vendor = company.Factories.VendorFactory.Create();
            var supplierView = GetVerbView(json);
            CustomerSupplierHelper.SetProperties(vendor, supplierView);
            vendor.Save();
            context.LastCreatedId = vendor.Key.Guid;
            // The payload Id must parse as a Guid; the mapping links it to the new vendor's key.
            GuidMappings.AddMapping(new Guid(supplierView.Id), vendor.Key.Guid);
        }
    }
}
