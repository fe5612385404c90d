/*
 * Builds payable transaction rows from four sources in a fixed order: purchase invoices, advance
 * payments, vendor credit memos and vendor receipts. Each record kept becomes a view with a
 * running number. The list is then sorted by overdue days, and delete-row views are appended after
 * the sorted rows. GetValues flattens the view at Position into 25 columns.
 */
using System;
using System.Linq;

using Sage.Zenvato.API;
using Sage.Data.Exchange.Common;
using Sage.Zenvato.API.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    public class PayableTransactionReader : ReaderBase<PayableReceivableTransactionView>
    {
        public override object[] GetValues()
        {
            PayableReceivableTransactionView thisView = List[Position];
            // The order of the array sets the column order and must stay in step with the 25
            // values below.
            return new object[] {thisView.Id, thisView.Code, thisView.Schema, thisView.ExtensionProperties, thisView.Reference, thisView.LinkType,
                thisView.LinkId, thisView.AccountId, thisView.DivisionId, thisView.ProjectId, thisView.CostId, thisView.Description, thisView.Date,
                thisView.Currency, thisView.Type, thisView.NetAmount, thisView.TaxAmounts, thisView.OutstandingBalance,
                thisView.LastPaymentDate, thisView.OriginatorType, thisView.OriginatorId, thisView.OverDueDays, thisView.Status, thisView.DueDate, thisView.IsDeleted};
        }

        protected override string GetSchemaName()
        {
            return "payableTransaction";
        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
            // One counter runs across all four sources, so numbers never restart: three invoices
            // and two kept advance payments get 1 to 5, and the first credit memo gets 6.
            int idcount = 0;
            // Read once so the three date filters share the same cutoff even if the load runs past
            // midnight.
            DateTime currentDate = DateTime.Today;

            PurchaseInvoiceList purchaseInvoiceList = company.Factories.PurchaseInvoiceFactory.List();
            LoadModifiers invoiceLoadModifiers = LoadModifiers.Create();
            // Only invoices with a nonzero amount due that are dated on or before today are
            // loaded.
            invoiceLoadModifiers.Filters =
                FilterExpression.AndAlso(
                    FilterExpression.NotEqual(FilterExpression.Property("PurchaseInvoice.AmountDue"), FilterExpression.Constant(0)),
                    FilterExpression.LessThanOrEqual(FilterExpression.Property("PurchaseInvoice.Date"), FilterExpression.Constant(currentDate))
                    );
            purchaseInvoiceList.Load(invoiceLoadModifiers);

            foreach (PurchaseInvoice record in purchaseInvoiceList)
            {
                idcount++;
                List.Add(new PayableReceivableTransactionView(company, record, idcount));
            }

            AdvancePaymentList advancePaymentList = company.Factories.AdvancePaymentFactory.List();
            LoadModifiers advancePaymentLoadModifiers = LoadModifiers.Create();
            advancePaymentLoadModifiers.Filters =
                FilterExpression.AndAlso(
                    FilterExpression.NotEqual(FilterExpression.Property("AdvancePayment.Amount"), FilterExpression.Constant(0)),
                    FilterExpression.LessThanOrEqual(FilterExpression.Property("AdvancePayment.Date"), FilterExpression.Constant(currentDate))
                    );
            advancePaymentList.Load(advancePaymentLoadModifiers);

            foreach (AdvancePayment record in advancePaymentList)
            {
                // The load filter tests the original Amount, so payments that are fully used still
                // arrive here and are dropped by this check.
                if (record.AmountRemaining != decimal.Zero)
                {
                    idcount++;
                    List.Add(new PayableReceivableTransactionView(company, record, idcount));
                }
            }
            advancePaymentList.Clear();

            VendorCreditMemoList vendorCreditMemoList = company.Factories.VendorCreditMemoFactory.List();
            LoadModifiers vendorCreditMemoLoadModifiers = LoadModifiers.Create();
            vendorCreditMemoLoadModifiers.Filters =
                FilterExpression.AndAlso(
                    FilterExpression.NotEqual(FilterExpression.Property("VendorCreditMemo.AmountDue"), FilterExpression.Constant(0)),
                    FilterExpression.LessThanOrEqual(FilterExpression.Property("VendorCreditMemo.Date"), FilterExpression.Constant(currentDate))
                    );
            vendorCreditMemoList.Load(vendorCreditMemoLoadModifiers);

            foreach (VendorCreditMemo record in vendorCreditMemoList)
            {
                idcount++;
                List.Add(new PayableReceivableTransactionView(company, record, idcount));
            }
            vendorCreditMemoList.Clear();

            VendorReceiptList vendorReceiptList = company.Factories.VendorReceiptFactory.List();
            // Receipts are loaded without a date or amount filter; only the remaining-amount check
            // below limits them.
            vendorReceiptList.Load();
            foreach (VendorReceipt record in vendorReceiptList)
            {
                if (record.AmountRemaining != decimal.Zero)
                {
                    idcount++;
                    List.Add(new PayableReceivableTransactionView(company, record, idcount));
                }
            }
            vendorReceiptList.Clear();

            // Numbers were given before sorting, so after this they are no longer in ascending
            // order. OrderByDescending is stable, so rows with equal overdue days keep their
            // source order: invoices first, then advance payments, credit memos and receipts.
            List = List.OrderByDescending(x => x.OverDueDays).ToList();

            // Delete-row views are added after the sort, so they always follow the live rows. They
            // receive the last number handed out, e.g. 10 after ten rows.
            List.AddRange(CommonDeleteRowsHelper<PayableReceivableTransactionView>.CreateDeletedTransactionViews(company, AppService, 
                    idcount, CommonDeleteRowsTransactionType.PayableTransaction));
        }

        public PayableTransactionReader(Company company, QueryDeltaState stateBefore, DataSyncAppService appService)
            : base(company, stateBefore, appService)
        {
        }
    }
}
