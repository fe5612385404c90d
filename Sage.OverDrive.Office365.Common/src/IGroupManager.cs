/*
 * Declares an asynchronous lookup of a dataset's initialized group id using a bearer token.
 */
using Sage.Data.Exchange.Model;
using System.Security;
using System.Threading.Tasks;

namespace Sage.OverDrive.Office365
{
    public interface IGroupManager
    {
        Task<string> GetInitializedGroupId(SecureString bearerToken, IDataset dataset);
    }
}
