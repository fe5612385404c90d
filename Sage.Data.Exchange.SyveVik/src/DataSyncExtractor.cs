/*
 * Supplies the base extractor with the queries it draws data from, and builds each one around the
 * same app service. The constructor only creates the query collection. Initialise fills it, and
 * the base class reads it through OnGetQueries, so the queries handed out are the ones the last
 * Initialise added. To add a new query, construct it in LoadQueries.
 */
using Sage.Data.Exchange.Model;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    class DataSyncExtractor : Sage.Data.Exchange.DataSyncExtractor<DataSyncAppService>
    {
        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// LoadQueries fills this collection and OnGetQueries hands it out.
        /// </summary>
        private DataQueries DataQueries { get; set; }

        #endregion

        #region Constructors

        public DataSyncExtractor(DataSyncAppService appService) : base(appService)
        {
            this.DataQueries = new DataQueries();
        }

        #endregion

        #region Methods

        public void Initialise()
        {
            LoadQueries();
        }

        /// <summary>
        /// Returns the collection object itself rather than a copy, so a later Initialise changes
        /// what it holds.
        /// </summary>
        protected override IEnumerable<IDataQuery> OnGetQueries()
        {
            return DataQueries;
        }

        #endregion

        #region QueryConfig

        /// <summary>
        /// Load the available queries 
        /// </summary>
        private void LoadQueries()
        {

            // Clearing first lets Initialise run more than once without adding every query twice.
            DataQueries.Clear();

            // All 36 queries take the app service this extractor holds. The reset check is added
            // ahead of the data queries, which follow as accounts, parties and contacts,
            // transaction types, receivables, payables and the revenue, expense and profit
            // queries.
            this.DataQueries.Add(new Queries.CheckForResetQuery(AppService));
            this.DataQueries.Add(new Queries.AccountQuery(AppService));
            this.DataQueries.Add(new Queries.AccountGroupQuery(AppService));
            this.DataQueries.Add(new Queries.ActualQuery(AppService));
            this.DataQueries.Add(new Queries.AccountStatusQuery(AppService));
            this.DataQueries.Add(new Queries.BankQuery(AppService));
            this.DataQueries.Add(new Queries.BudgetQuery(AppService));
            this.DataQueries.Add(new Queries.ChartOfAccountsQuery(AppService));
            this.DataQueries.Add(new Queries.CommunicationQuery(AppService));
            this.DataQueries.Add(new Queries.CompanyQuery(AppService));
            this.DataQueries.Add(new Queries.CostQuery(AppService));
            this.DataQueries.Add(new Queries.ContactQuery(AppService));
            this.DataQueries.Add(new Queries.CustomerQuery(AppService));
            this.DataQueries.Add(new Queries.DivisionQuery(AppService));
            this.DataQueries.Add(new Queries.NoteQuery(AppService));
            this.DataQueries.Add(new Queries.PeriodQuery(AppService));
            this.DataQueries.Add(new Queries.ProjectQuery(AppService));
            this.DataQueries.Add(new Queries.SettingsQuery(AppService));
            this.DataQueries.Add(new Queries.SalesTaxCodeQuery(AppService));
            this.DataQueries.Add(new Queries.SupplierQuery(AppService));
            this.DataQueries.Add(new Queries.TransactionQuery(AppService));
            this.DataQueries.Add(new Queries.TrxAdvancePaymentQuery(AppService));
            this.DataQueries.Add(new Queries.TrxAdvanceReceiptQuery(AppService));
            this.DataQueries.Add(new Queries.TrxPaymentQuery(AppService));
            this.DataQueries.Add(new Queries.TrxPurchaseInvoiceQuery(AppService));
            this.DataQueries.Add(new Queries.TrxReceiptQuery(AppService));
            this.DataQueries.Add(new Queries.TrxSalesInvoiceQuery(AppService));
            this.DataQueries.Add(new Queries.ReceivableQuery(AppService));
            this.DataQueries.Add(new Queries.ReceivableAccountQuery(AppService));
            this.DataQueries.Add(new Queries.ReceivableTransactionQuery(AppService));
            this.DataQueries.Add(new Queries.PayableQuery(AppService));
            this.DataQueries.Add(new Queries.PayableAccountQuery(AppService));
            this.DataQueries.Add(new Queries.PayableTransactionQuery(AppService));
            this.DataQueries.Add(new Queries.RevenueQuery(AppService));
            this.DataQueries.Add(new Queries.ExpenseQuery(AppService));
            this.DataQueries.Add(new Queries.ProfitLossQuery(AppService));

        }


        #endregion
    }
}
