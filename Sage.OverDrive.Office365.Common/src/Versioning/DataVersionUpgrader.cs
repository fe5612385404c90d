using Sage.Data.Exchange.GraphExcelAPI.Model;
using System.Security;
using System.Threading.Tasks;

namespace Sage.OverDrive.Office365.Versioning
{
    /// <summary>
    /// Empty version upgrade handler, used to test upgrade path.
    /// </summary>
    internal class DataVersionUpgrader
    {
        /// <summary>
        /// Gets or sets what range to change the version number only.
        /// </summary>
        public System.Version SourceVersion { get; set; }

        /// <summary>
        /// Gets or sets the version range to update to.
        /// </summary>
        public System.Version DestinationVersion { get; set; }

        /// <summary>
        /// Gets the OneDrive client.
        /// </summary>
        public IOneDriveClient OneDriveClient { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataVersionUpgrader"/> class.
        /// </summary>
        /// <param name="oneDriveClient">The one drive client.</param>
        public DataVersionUpgrader(IOneDriveClient oneDriveClient)
        {
            this.OneDriveClient = oneDriveClient;
        }

        /// <summary>
        /// Does an upgrade.
        /// </summary>
        /// <param name="accessToken">Graph secureString token</param>
        /// <returns>task</returns>
        public async Task DoUpgrade(SecureString accessToken)
        {
            await Task.FromResult(false);
        }
    }
}
