/*
 * Holds the Graph connection state for one data context: a Graph bearer token, the group id, the
 * root site name, the root host name, and a separately cached SharePoint token. Initialise must
 * run first; it stores the service provider, fetches the Graph token, resolves the group id, polls
 * for the site name, and reads the host name, in that order, because each step needs the ones
 * before it. The same state is also exposed through explicit ISyncStateContext members, including
 * a lazily built OneDrive client that retries on 404 and is dropped whenever the Graph token is
 * renewed.
 */
using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Model;
using System;
using System.Security;
using System.Threading.Tasks;

namespace Sage.OverDrive.Office365
{
    using Core.Common.Security;
    using Core.Microsoft.Graph.Client;
    using Core.Microsoft.Graph.Model;
    using Sage.Data.Exchange.Helpers;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    public class GraphContextProvider : IGraphContextProvider, ISupportsAsyncInitialisation, ISyncStateContext
    {
        public GraphContextProvider(DataContext dataContext)
        {
            DataContext = dataContext;
        }

        public DataContext DataContext { get; }

        public string HostName { get; private set; }

        public string HostUrl => string.Format(HostUrlFormat, HostName);
        public string GroupId { get; private set; }
        public string RootSiteName { get; private set; }
        public SecureString GraphBearerToken { get; private set; }
        
        public IServiceProvider ServiceProvider { get; private set; }
        /// <summary>
        /// These lookups go through ServiceProvider, which only OnInitialise sets, so they depend
        /// on initialisation having run.
        /// </summary>
        protected ISiteClient SiteClient => ServiceProvider.GetService<ISiteClient>();
        protected IObjectStore ObjectStore => ServiceProvider.GetService<IObjectStore>();
        protected IGroupManager GroupManager => ServiceProvider.GetService<IGroupManager>();

        public Task Initialise(IServiceProvider serviceProvider)
        {
            return OnInitialise(serviceProvider);
        }

        /// <summary>
        /// Returns the plain-text SharePoint token, fetching a new one first when none is cached or
        /// the cached one is at least 11 minutes old.
        /// </summary>
        public async Task<string> GetSharePointToken()
        {
            if (IsTokenRefreshRequired)
                await RefreshSharePointToken();
            return _sharePointBearerTokenString;
        }

        public async Task Reauthenticate()
        {
            // Used both by initialisation and by ISyncStateContext.Reauthenticate.
            GraphBearerToken = await OfficeConfigHelper.GetToken(ObjectStore, DataContext.Dataset);
            // the retry client holds the token it was made with
            _retryOneDriveClient = null;
        }

        /// <summary>
        /// ServiceProvider must be set before Reauthenticate because ObjectStore resolves through
        /// it, and GroupId must be set before the site lookup, which passes it.
        /// </summary>
        protected virtual async Task OnInitialise(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            await Reauthenticate();
            
            GroupId = GroupHelper.GetRawGroupId(await GroupManager.GetInitializedGroupId(GraphBearerToken, DataContext.Dataset));
            RootSiteName = await GetSiteNameWithRetry();
            HostName = await SiteClient.GetRootHostName(GraphBearerToken);
        }

        /// <summary>
        /// Tries up to five times and returns the first non-empty site name. The delay also follows
        /// the fifth failure, so a site that never appears waits 500+1000+2000+4000+8000 = 15500 ms
        /// before the ApplicationException is thrown.
        /// </summary>
        private async Task<string> GetSiteNameWithRetry()
        {
            string siteName = null;
            int tryNumber = 0;

            while(tryNumber < SiteNameRetryCount)
            {
                siteName = await SiteClient.GetSiteName(GraphBearerToken, GroupId);

                if (!string.IsNullOrEmpty(siteName))
                    return siteName;

                await Task.Delay(SiteNameDelayMs * (int)Math.Pow(2, tryNumber)); //exponential backoff, (500, 1000, 2000, 4000, 8000 ms)
                tryNumber++;
            }
            throw new ApplicationException(Resources.ErrorSiteNotFound);
        }
        #region ISyncStateContext

        /// <summary>
        /// The explicit members forward to the same state, so sync code sees the current token and
        /// group id rather than copies.
        /// </summary>
        DataContext ISyncStateContext.DataContext => DataContext;

        IObjectStore ISyncStateContext.ObjectStore => ObjectStore;

        SecureString ISyncStateContext.BearerToken => GraphBearerToken;

        string ISyncStateContext.GroupId => GroupId;

        IGraphGroupClient ISyncStateContext.GraphGroupClient => ServiceProvider.GetService<IGraphGroupClient>();

        IOneDriveClient ISyncStateContext.OneDriveClient => ServiceProvider.GetService<IOneDriveClient>();

        IOneDriveClient ISyncStateContext.RetryOnNotFoundOneDriveClient
        {
            get
            {
                if (_retryOneDriveClient == null)
                {
                    // The 404 list makes not-found responses retryable with exponential backoff;
                    // the client captures the token current at creation, which is why
                    // Reauthenticate clears this field.
                    var strategy = new GraphRetryStrategy(Core.Common.Retry.BackOffStrategy.ExponentialBackoff, 8, 3, new int[] { 404 });
                    var request = new GraphRequest(strategy);
                    _retryOneDriveClient = new OneDriveClient(request, GraphConfig.GraphApiUri, GraphConfig.GraphApiVersion, GraphBearerToken);
                }

                return _retryOneDriveClient;
            }
        }

        /// <summary>
        /// Goes through the public method so the retry client is reset along with the token.
        /// </summary>
        async Task ISyncStateContext.Reauthenticate()
        {
            await Reauthenticate();
        }

        #endregion ISyncStateContext

        /// <summary>
        /// Stores the secure token, a plain-string copy for callers, and the UTC time it was
        /// obtained, which IsTokenRefreshRequired measures against.
        /// </summary>
        private async Task RefreshSharePointToken()
        {

            _sharePointBearerToken = await OfficeConfigHelper.GetToken(ObjectStore, DataContext.Dataset, HostUrl);
            _sharePointBearerTokenString = SecureStringHelper.convertToUnSecureString(_sharePointBearerToken);
            _lastGotSharePointBearerToken = DateTime.UtcNow;
        }

        /// <summary>
        /// True when either form of the token is missing, or when it is 11 minutes old or more; a
        /// token fetched 10.5 minutes ago is reused, one fetched 11 minutes ago is refreshed.
        /// </summary>
        private bool IsTokenRefreshRequired
        {
            get
            {
                if (_sharePointBearerToken != null && _sharePointBearerTokenString != null)
                {
                    var minutes = DateTime.UtcNow.Subtract(_lastGotSharePointBearerToken).TotalMinutes;
                    return minutes >= RefreshSharePointTokenMinutes;
                }

                return true;
            }
        }

        public const string HostUrlFormat = "https://{0}";
        private const int RefreshSharePointTokenMinutes = 11;
        private const int SiteNameRetryCount = 5;
        private const int SiteNameDelayMs = 500;
        /// <summary>
        /// Stays at DateTime's default until the first refresh; it is only read once both token
        /// fields are non-null.
        /// </summary>
        private DateTime _lastGotSharePointBearerToken;
        private SecureString _sharePointBearerToken = null;
        private string _sharePointBearerTokenString = null;
        private IOneDriveClient _retryOneDriveClient;
    }
}
