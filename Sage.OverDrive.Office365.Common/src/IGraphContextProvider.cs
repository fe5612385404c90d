/*
 * Defines the contracts through which sync code gets its per-group state: a data context, object
 * store, bearer token, group id, and Graph group and OneDrive clients. The provider adds
 * SharePoint host details, a separate Graph token and an asynchronous SharePoint token fetch.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;
using System.Security;
using System.Threading.Tasks;
using IOneDriveClient = Sage.Data.Exchange.GraphExcelAPI.Model.IOneDriveClient;

namespace Sage.OverDrive.Office365
{
    public interface ISyncStateContext
    {
        DataContext DataContext { get; }
        IObjectStore ObjectStore { get; }
        SecureString BearerToken { get; }
        string GroupId { get; }
        Sage.Core.Microsoft.Graph.Model.IGraphGroupClient GraphGroupClient { get; }
        IOneDriveClient OneDriveClient { get; }
        IOneDriveClient RetryOnNotFoundOneDriveClient { get; }
        Task Reauthenticate();
    }

    public interface IGraphContextProvider : ISupportsAsyncInitialisation, ISyncStateContext 
    {
        string HostName { get; }
        string HostUrl { get; }
        string RootSiteName { get; }
        /// <summary>
        /// Declared alongside the inherited BearerToken, so implementers supply both tokens.
        /// </summary>
        SecureString GraphBearerToken { get; }
        IServiceProvider ServiceProvider { get; }

        Task<string> GetSharePointToken();
    }
}
