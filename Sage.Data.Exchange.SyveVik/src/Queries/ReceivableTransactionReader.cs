/*
 * Builds the receivable-transaction rows for a company. Sales invoices, advance receipts, customer
 * credit memos and customer payments that still carry an amount are loaded one source after
 * another, and each is wrapped in a PayableReceivableTransactionView with a running sequence
 * number. The list is then sorted by overdue days, highest first, and rows for deleted
 * transactions are appended after the sort. GetValues turns the view at the current Position into
 * a row array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Data.Exchange.Common;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    public class ReceivableTransactionReader : ReaderBase<PayableReceivableTransactionView>
    {
        public override object[] GetValues()
        {
            // Reads the entry at the reader's current Position in List, which GetAndLoadList
            // filled. The array order below is the column order of each row, so adding or moving a
            // field shifts every later column.
            PayableReceivableTransactionView view = List[Position];
            return new object[]
            {
                view.Id,
                view.Code,
                view.Schema,
                view.ExtensionProperties,
                view.Reference,
                view.LinkType,
                view.LinkId,
                view.AccountId,
                view.DivisionId,
                view.ProjectId,
                view.CostId,
                view.Description,
                view.Date,
                view.Currency,
                view.Type,
                view.NetAmount,
                view.TaxAmounts,
                view.OutstandingBalance,
                view.LastPaymentDate,
                view.OriginatorType,
                view.OriginatorId,
                view.OverDueDays,
                view.Status,
                view.DueDate,
                view.IsDeleted,
            };
        }

        protected override string GetSchemaName()
        {
            return "receivableTransaction";
        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
            // A single counter runs across all four sources, so sequence numbers stay unique. For
            // example, 3 invoices and 2 kept receipts get 1 to 5, and the first credit memo gets
            // 6.
            int count = 0;
            // Read once so every filter uses the same cut-off. Documents dated after today are
            // excluded.
            DateTime today = DateTime.Today;
            //sales invoice
            SalesInvoiceList salesInvoices = company.Factories.SalesInvoiceFactory.List();

            LoadModifiers salesInvoiceModifiers = LoadModifiers.Create();
            // Keeps invoices with a non-zero AmountDue dated on or before today. The filter is
            // applied by Load, so no check is needed in the loop.
            salesInvoiceModifiers.Filters = FilterExpression.AndAlso(FilterExpression.NotEqual(FilterExpression.Property("SalesInvoice.AmountDue"), FilterExpression.Constant(0)), FilterExpression.LessThanOrEqual(FilterExpression.Property("SalesInvoice.Date"), FilterExpression.Constant(today)));
            salesInvoices.Load(salesInvoiceModifiers);

            foreach (SalesInvoice salesInvoice in salesInvoices)
            {
                count++;
                List.Add(new PayableReceivableTransactionView(company, salesInvoice, count));
            }
            // Once the views are built, the loaded invoice list is cleared.
            salesInvoices.Clear();
            //advance receipt
            AdvanceReceiptList advanceReceipts = company.Factories.AdvanceReceiptFactory.List();
            LoadModifiers advanceReceiptModifiers = LoadModifiers.Create();
            // This filters on the total Amount, not on what is left, so receipts that are already
            // fully applied still load. They are skipped by the AmountRemaining check below.
            advanceReceiptModifiers.Filters = FilterExpression.AndAlso(FilterExpression.NotEqual(FilterExpression.Property("AdvanceReceipt.Amount"), FilterExpression.Constant(0)), FilterExpression.LessThanOrEqual(FilterExpression.Property("AdvanceReceipt.Date"), FilterExpression.Constant(today)));
            advanceReceipts.Load(advanceReceiptModifiers);
            foreach (AdvanceReceipt advanceReceipt in advanceReceipts)
            {
                if (advanceReceipt.AmountRemaining != 0)
                {
                    count++;
                    List.Add(new PayableReceivableTransactionView(company, advanceReceipt, count));
                }
            }
            advanceReceipts.Clear();
            //customer credit memos
            CustomerCreditMemoList customerCreditMemos = company.Factories.CustomerCreditMemoFactory.List();
            
            LoadModifiers customerCreditMemoModifiers = LoadModifiers.Create();
            customerCreditMemoModifiers.Filters = FilterExpression.AndAlso(FilterExpression.NotEqual(FilterExpression.Property("CustomerCreditMemo.AmountDue"), FilterExpression.Constant(0)), FilterExpression.LessThanOrEqual(FilterExpression.Property("CustomerCreditMemo.Date"), FilterExpression.Constant(today)));
            customerCreditMemos.Load(customerCreditMemoModifiers);

        
            // No check here, because the load filter already dropped memos whose AmountDue is
            // zero.
            foreach (CustomerCreditMemo customerCreditMemo in customerCreditMemos)
            {
                
                    count++;
                    List.Add(new PayableReceivableTransactionView(company, customerCreditMemo, count));
                
            }
            customerCreditMemos.Clear();
            //customer payments
            CustomerPaymentList customerPayments = company.Factories.CustomerPaymentFactory.List();
            // Loaded with no filter, so payments of any date are read, and only a zero
            // AmountRemaining excludes one.
            customerPayments.Load();

            foreach (CustomerPayment customerPayment in customerPayments)
            {
                if (customerPayment.AmountRemaining != 0)
                {
                    count++;
                    List.Add(new PayableReceivableTransactionView(company, customerPayment, count));
                }
            }
            customerPayments.Clear();
            // Sorts the live rows by OverDueDays, highest first. LINQ ordering is stable, so ties
            // keep source order. Sequence numbers therefore no longer follow list position.
            List = List.OrderByDescending(x => x.OverDueDays).ToList();


            // Added after the sort so deleted rows stay at the end rather than being reordered. It
            // receives count, the last number given to a live row.
            List.AddRange(CommonDeleteRowsHelper<PayableReceivableTransactionView>.CreateDeletedTransactionViews(company, AppService, count, CommonDeleteRowsTransactionType.ReceivableTransaction));   //this line needs to be at the end
        }

        public ReceivableTransactionReader(Company company, QueryDeltaState stateBefore, DataSyncAppService appService) : base(company, stateBefore, appService)
        {
        }
    }
}
