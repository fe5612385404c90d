using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Model;
using System;
using System.Security;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365.Versioning
{
    /// <summary>
    /// Base class for an upgrade handler.
    /// </summary>
    public abstract class UpgradeHandlerBase
    {
        /// <summary>
        /// Upgrades the specified workbook to a new version representation.
        /// </summary>
        /// <param name="accessToken">The access Token for Microsoft Graph.</param>
        /// <param name="dataset">The dataset.</param>
        /// <param name="groupId">The group id.</param>
        protected abstract Task OnDoUpgrade(SecureString accessToken, IDataset dataset, string groupId);

        /// <summary>
        /// Gets the name of the source version.
        /// </summary>
        protected abstract Version OnGetSourceVersion();

        /// <summary>
        /// Gets the name version the upgrade handles going to.
        /// </summary>
        protected abstract Version OnGetDestinationVersion();

        /// <summary>
        /// Constructor
        /// </summary>
        public UpgradeHandlerBase(IServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Gets the name of the source version.
        /// </summary>
        public Version SourceVersion => OnGetSourceVersion();

        /// <summary>
        /// Gets the name version the upgrade handles going to.
        /// </summary>
        public Version DestinationVersion => OnGetDestinationVersion();

        /// <summary>
        /// Gets the ServiceProvider
        /// </summary>
        public IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Gets the Graph Group Client
        /// </summary>
        protected IGraphGroupClient GraphGroupClient => this.ServiceProvider.GetService<IGraphGroupClient>();

        /// <summary>
        /// Gets the OneDrive client
        /// </summary>
        protected IOneDriveClient OneDriveClient => this.ServiceProvider.GetService<IOneDriveClient>();

        /// <summary>
        /// Upgrades the specified workbook to a new version representation.
        /// </summary>
        /// <param name="accessToken">The access Token for Microsoft Graph.</param>
        /// <param name="dataset">The dataset.</param>
        /// <param name="groupId">The group id.</param>
        public async Task DoUpgrade(SecureString accessToken, IDataset dataset, string groupId)
        {
            await OnDoUpgrade(accessToken, dataset, groupId);
        }
    }
}
