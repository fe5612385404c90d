/*
 * Describes a source of Microsoft bearer tokens tied to a data context, exposing Graph and
 * SharePoint tokens plus calls that fetch or force-refresh them.
 */
using System.Security;
using System.Threading.Tasks;

using Sage.Data.Exchange;

namespace Sage.OverDrive.SharePoint
{
    public interface IMicrosoftApiToken
    {
        DataContext Context { get; }
        SecureString GraphBearerToken { get; }
        string GroupId { get; }
        string SharePointBearerTokenString { get; set; }
        string GraphBearerTokenString { get; set; }
        Sage.Data.Exchange.Model.IServiceProvider ServiceProvider { get; }
        Task<MicrosoftApiToken> GetToken();
        Task ForceRefresh();
    }
}
