/*
 * Provides the shared plumbing of the queries. QueryBase implements IDataQuery with fixed metadata
 * and a Run method that opens the dataset's company, asks CreateReader for a reader and closes the
 * company whatever happens. Subclasses either pass a reader factory to the constructor or override
 * CreateReader. ViewQuery turns a sequence of views into a ViewReader, and EmptyQuery supplies an
 * empty sequence. Because the company is closed as soon as CreateReader returns, each reader must
 * have fetched its rows by then; ViewReader does this by copying the views in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// Base of the queries: opens the company of the dataset, creates the reader over it and closes it again.
    /// </summary>
    public abstract class QueryBase : IDataQuery
    {
        /// <summary>
        /// This stays null when a subclass passes no factory, as ViewQuery does. Such a subclass
        /// must override CreateReader.
        /// </summary>
        private readonly Func<Company, QueryDeltaState, IDataReader> _createReader;

        protected QueryBase(DataSyncAppService appService, string name, Func<Company, QueryDeltaState, IDataReader> createReader = null)
        {
            AppService = appService;
            Name = name;
            _createReader = createReader;
        }

        protected DataSyncAppService AppService { get; }

        public IDataSyncAppService Adapter => AppService;

        public string Name { get; }

        public string Description => Name;

        public bool Hidden => false;

        public string Formatter => null;

        public DataFormatting Formatting => DataFormatting.None;

        public DataQueryCapabilities Capabilities => DataQueryCapabilities.None;

        public bool IsSubQueryOnly => false;

        public IEnumerable<string> Tags => Enumerable.Empty<string>();

        public IDataReader Run(DataContext context, QueryDeltaState stateBefore = null)
        {
            Company company = CompanyHelper.OpenCompany(AppService, context.Dataset);
            try
            {
                // The reader is built here while the company is open; anything left lazy would be
                // enumerated after Close.
                return CreateReader(company, stateBefore);
            }
            finally
            {
                // Runs even when CreateReader throws, for example the RequiresResetException of
                // CheckForResetQuery.
                company.Close();
            }
        }

        protected virtual IDataReader CreateReader(Company company, QueryDeltaState stateBefore)
        {
            return _createReader(company, stateBefore);
        }

        /// <summary>
        /// The accounts of the company, or those of one classification.
        /// </summary>
        protected static AccountList GetAccounts(Company company, AccountClassification? classification = null)
        {
            AccountList accounts = company.Factories.AccountFactory.List();
            LoadModifiers modifiers = LoadModifiers.Create();
            // Without a classification the modifiers carry no filter, and every account is loaded.
            if (classification != null)
            {
                // Filters on the Account.Classification property being equal to the given value.
                modifiers.Filters = FilterExpression.Equal(FilterExpression.Property("Account.Classification"), FilterExpression.Constant(classification.Value));
            }
            accounts.Load(modifiers);
            return accounts;
        }
    }

    /// <summary>
    /// A query whose rows are views of the company.
    /// </summary>
    public abstract class ViewQuery<T> : QueryBase
    {
        private readonly Func<Company, QueryDeltaState, IEnumerable<T>> _getViews;

        protected ViewQuery(DataSyncAppService appService, string name, Func<Company, QueryDeltaState, IEnumerable<T>> getViews)
            : base(appService, name)
        {
            _getViews = getViews;
        }

        protected override IDataReader CreateReader(Company company, QueryDeltaState stateBefore)
        {
            // The ViewReader constructor enumerates the views into its list here, so deferred LINQ
            // in the view functions runs against the still-open company.
            return new ViewReader<T>(Name, _getViews(company, stateBefore));
        }
    }

    /// <summary>
    /// A resource that the company has no data for.
    /// </summary>
    public abstract class EmptyQuery : ViewQuery<object>
    {
        /// <summary>
        /// Supplies an empty sequence, so the reader has this resource's schema name but Read
        /// returns false at once.
        /// </summary>
        protected EmptyQuery(DataSyncAppService appService, string name)
            : base(appService, name, (company, stateBefore) => Enumerable.Empty<object>())
        {
        }
    }
}
