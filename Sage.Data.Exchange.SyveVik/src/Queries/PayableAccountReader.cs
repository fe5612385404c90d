/*
 * Turns each vendor into one payable account row. GetAndLoadList fills the inherited List with
 * account views that a shared helper builds from the company's vendors, the payables aging
 * settings and the payable-account delete-rows type. GetValues then flattens the view at the
 * current Position into a fixed array of thirteen columns.
 */
using System.Collections.Generic;

using Sage.Zenvato.API;
using Sage.Data.Exchange.Common;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    public class PayableAccountReader: ReaderBase<PayableReceivableAccountView>
    {
        public override object[] GetValues()
        {
            PayableReceivableAccountView thisView = List[Position];
            // The order of the array sets the column order; ReceivableAccountReader returns the
            // same thirteen values in the same order.
            return new object[] {thisView.Id, thisView.Period, thisView.Description, thisView.OverdueDescription, thisView.Code,
                thisView.CreditLimit, thisView.Balance, thisView.FinancialOverdue, thisView.Currency, thisView.ParentAccountId,
                thisView.Schema, thisView.ExtensionProperties, thisView.IsDeleted};
        }

        protected override string GetSchemaName()
        {
            return "payableAccount";
        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
            // Account building, aging and delete rows all happen inside the helper; this reader
            // only picks vendors, payables ages and the PayableAccount type.
            List.AddRange(PayableReceivableAccountHelper<Vendor>.CreatePayableReceivableAccountViews(company, AppService, CustomerSupplierHelper.GetVendors(company, null, true), 
                company.Defaults.Payables.Ages, CommonDeleteRowsTransactionType.PayableAccount));
        }

        public PayableAccountReader(Company company, QueryDeltaState stateBefore, DataSyncAppService appService)
            : base(company, stateBefore, appService)
        {
        }
    }
}
