/*
 * Hands out Graph and SharePoint bearer tokens taken from the Office 365 graph context of a data
 * context. GetToken reauthenticates through that provider when its cached Graph token is missing
 * or at least a minute old, then builds a new instance carrying both tokens as plain strings.
 * ForceRefresh skips the age check. The cache time and token string live on the instance that was
 * asked, not on the one returned.
 */
using System;
using System.Security;
using System.Threading.Tasks;

using Sage.Core.Common.Security;
using Sage.Data.Exchange;
using Sage.OverDrive.Office365;

namespace Sage.OverDrive.SharePoint
{
    public class MicrosoftApiToken : IMicrosoftApiToken
    {
        public const string HostUrlFormat = "https://{0}";

        public MicrosoftApiToken(DataContext context)
        {
            Context = context;
        }

        public DataContext Context { get; }

        /// <summary>
        /// Resolved anew from Context on every access, so the graph provider is never held by this
        /// object.
        /// </summary>
        protected Office365ConnectivityContext Office365Context => Context.ConnectivityContext.GetOffice365Context();
        protected IGraphContextProvider GraphContextProvider => Office365Context.GraphContext;
        public SecureString GraphBearerToken => GraphContextProvider.GraphBearerToken;
        public string GroupId => GraphContextProvider.GroupId;
        public string SharePointBearerTokenString { get; set; }
        public string GraphBearerTokenString { get; set; }
        public Sage.Data.Exchange.Model.IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Gets the "MicrosoftApiToken" asynchronously.
        /// </summary>
        /// <returns>the instance of MicrosoftApiToken</returns>
        public async Task<MicrosoftApiToken> GetToken()
        {
                if (IsGraphTokenRefreshRequired)
                {
                    await RefreshGraphSharePointToken();
                }
            
            // The returned object shares Context but starts with an empty cache, so calling
            // GetToken on it will reauthenticate once.
            MicrosoftApiToken apiToken = new MicrosoftApiToken(Context);

                apiToken.SharePointBearerTokenString = await GraphContextProvider.GetSharePointToken();
               
                apiToken.GraphBearerTokenString = SecureStringHelper.convertToUnSecureString(GraphContextProvider.GraphBearerToken);


            return apiToken;
        }

        public async Task ForceRefresh()
        {
            await RefreshGraphSharePointToken();
        }

        private async Task RefreshGraphSharePointToken()
        {
            
                await GraphContextProvider.Reauthenticate();
                _graphSharePointBearerTokenString = SecureStringHelper.convertToUnSecureString(GraphContextProvider.GraphBearerToken);
              
                // Stamped only after reauthentication completes; if Reauthenticate throws, the old
                // timestamp and string stay.
                _lastGotGraphSharePointBearerToken = DateTime.UtcNow;
            
        }
        #region Private Members

        private const int RefreshTokenMinutes = 1;
        private const int SiteNameRetryCount = 5;
        private const int SiteNameDelayMs = 500;
        private DateTime _lastGotGraphSharePointBearerToken;
        private string _graphSharePointBearerTokenString;
        
        private bool IsGraphTokenRefreshRequired
        {
            get
            {
                if (_graphSharePointBearerTokenString == null)
                {
                    return true;
                }
                
                // Example: fetched 30 seconds ago gives 0.5 minutes, no refresh; 61 seconds ago
                // gives about 1.02, refresh.
                return DateTime.UtcNow.Subtract(_lastGotGraphSharePointBearerToken).TotalMinutes >= RefreshTokenMinutes;
            }
        }

        #endregion
    }
}
