using Newtonsoft.Json.Linq;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Helpers;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365.Versioning
{
    /// <summary>
    /// Checks dataset versions, migrates data as necessary.
    /// </summary>
    internal class DataVersionManager
    {
        private const string EngineType = "DataVersionManager";
        private const string UpgradeOperation = "DataVersionUpgrade";
        private const string MetadataFilename = "_groupMetadata.txt";
        private const string MetadataFolder = "sageData/";
        private const string StatusCodeKey = "StatusCode";
        private const string NotFoundCode = "NotFound";
        private const int NumRetries = 3;
        private const int RetryDelayMs = 500;

        /// <summary>
        /// Initialises a new instance of the <see cref="DataVersionManager"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public DataVersionManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;

            // Destination version is currently only stored as a member so that DataVersionManagerTests
            // has the ability to set a mocked DestinationVersion; otherwise it should be a const/readonly.
            DestinationVersion = DataVersions.CurrentSoftwareDataVersion;

            VersionUpgradeHandlers = new List<UpgradeHandlerBase>
            {
                new Version_1_1_0_0(ServiceProvider), new Version_1_2_0_0(ServiceProvider)
            };
        }

        /// <summary>
        /// Gets or sets the version of the latest software data.
        /// </summary>
        public Version DestinationVersion { get; set; }

        /// <summary>
        /// Gets the version the software data is currently at.
        /// </summary>
        public Version SourceVersion { get; private set; }

        /// <summary>
        /// Gets a value indicating whether is RoleEnabled feature enabled from the metadata.
        /// </summary>
        public bool IsRoleEnabled { get; private set; }

        /// <summary>
        /// Gets or sets the service provider.
        /// </summary>
        private IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Gets or sets the metadata that is written to the group.
        /// </summary>
        private SageApplicationMetadata CurrentVersionMetadata { get; set; }

        /// <summary>
        /// Gets or sets a list of upgrade handlers that handle the various version step.
        /// This list should be maintained ordered by source version.
        /// </summary>
        private IList<UpgradeHandlerBase> VersionUpgradeHandlers { get; set; }

        /// <summary>
        /// Gets the OneDrive client service.
        /// </summary>
        private IOneDriveClient OneDriveClient => ServiceProvider.GetService<IOneDriveClient>();

        /// <summary>
        /// Gets the Graph group client service.
        /// </summary>
        private IGraphGroupClient GroupClient => ServiceProvider.GetService<IGraphGroupClient>();

        /// <summary>
        /// Performs an upgrade of the workbook version if required.
        /// </summary>
        /// <param name="accessToken">Graph access token</param>
        /// <param name="dataset">the dataset</param>
        /// <param name="groupId">id of the group.</param>
        /// <returns>Task that upgrades data versions if required</returns>
        public async Task UpgradeDataVersionIfRequired(System.Security.SecureString accessToken, IDataset dataset, string groupId)
        {
            bool anyUpgrades = false;
            await FetchMetadata(accessToken, dataset, groupId);
            if (SourceVersion == null || DestinationVersion == null)
            {
                throw new ArgumentNullException("Both SourceVersion and DestinationVersion are required.");
            }

            if (SourceVersion > DestinationVersion)
            {
                // Sync cannot proceed if someone has been using a newer version of the software.
                throw new DataIsFromLaterVersionException();
            }

            if (SourceVersion < DestinationVersion)
            {
                anyUpgrades = await UpgradeDataVersion(accessToken, dataset, groupId);
            }

            if (dataset.IsRoleEnabled() && !this.CurrentVersionMetadata.IsRolesEnabled)
            {
                await MarkAsRoleEnabled(accessToken, dataset, groupId);
                anyUpgrades = true; 
            }

            if (anyUpgrades)
            {
                throw new RequiresResetException();
            }
        }

        public async Task FetchMetadata(System.Security.SecureString accessToken, IDataset dataset, string groupId)
        {
            this.CurrentVersionMetadata = await GroupClient.GetApplicationMetadata<SageApplicationMetadata>(accessToken, GroupHelper.GetRawGroupId(groupId));

            if (this.CurrentVersionMetadata == null)
            {
                // A previous version of the software that did not check data versions has been used.
                // Start the upgrade process from Preliminary Data Version (1.0.0.0).
                SourceVersion = DataVersions.PreCheckDataVersion;
                this.CurrentVersionMetadata = new SageApplicationMetadata(SourceVersion);
            }
            else
            {
                SourceVersion = new Version(this.CurrentVersionMetadata.Version);
            }

            IsRoleEnabled = this.CurrentVersionMetadata.IsRolesEnabled;
        }

        /// <summary>
        /// Upgrades the data version to the destination version.
        /// </summary>
        /// <param name="accessToken">Graph access token</param>
        /// <param name="dataset">the dataset</param>
        /// <param name="groupId">id of the group.</param>
        /// <returns>Task that returns true if a data version upgrade was performed otherwise false.</returns>
        private async Task<bool> UpgradeDataVersion(System.Security.SecureString accessToken, IDataset dataset, string groupId)
        {
            bool upgradePerformed = false;

            // Find version handler and call DoUpgrade().
            UpgradeHandlerBase upgradeHandler = GetNextUpgradeHandler();
            while (upgradeHandler != null)
            {
                DateTime start = DateTime.UtcNow;

                // Perform version upgrade.
                await upgradeHandler.DoUpgrade(accessToken, dataset, groupId);

                CurrentVersionMetadata.Version = upgradeHandler.DestinationVersion.ToString();
                // Update metadata with new version.
                await this.WriteCurrentVersionMetadata(accessToken, groupId);

                // Log that the upgrade has been performed.
                this.LogMessage(dataset, DateTime.UtcNow - start, Resources.UpgradedDataVersion, SourceVersion, upgradeHandler.DestinationVersion);

                // Set source version and locate next upgrade handler.
                SourceVersion = upgradeHandler.DestinationVersion;
                upgradePerformed = true;
                upgradeHandler = GetNextUpgradeHandler();
            }

            return upgradePerformed;
        }

        /// <summary>
        /// Writes the current version metadata to the group's application metadata.
        /// </summary>
        /// <param name="accessToken">Graph access token</param>
        /// <param name="groupId">id of the group.</param>
        /// <returns>Task</returns>
        private async Task WriteCurrentVersionMetadata(System.Security.SecureString accessToken, string groupId)
        {
            if (this.CurrentVersionMetadata == null)
            {
                throw new InvalidOperationException();
            }
            
            await this.GroupClient.SetApplicationMetadata<SageApplicationMetadata>(accessToken, GroupHelper.GetRawGroupId(groupId), this.CurrentVersionMetadata);
        }

        /// <summary>
        /// Retrieves the next upgrade handler to process based on the source version data.
        /// </summary>
        /// <returns>The next handler to use, or null if we are at the version specified by SourceVersion.</returns>
        private UpgradeHandlerBase GetNextUpgradeHandler()
        {
            return VersionUpgradeHandlers.FirstOrDefault((uh) => uh.SourceVersion == this.SourceVersion);
        }

        private static async Task RetryOnException(Func<Task> action)
        {
            int tryNumber = 0;
            while (tryNumber < NumRetries)
            {
                try
                {
                    await action.Invoke();
                    break;
                }
                catch (Exception)
                {
                    // Rethrow on last exception.
                    if (tryNumber >= NumRetries - 1)
                    {
                        throw;
                    }
                }

                await Task.Delay(RetryDelayMs);
                ++tryNumber;
            }
        }

        private void LogMessage(IDataset dataset, TimeSpan duration, string format, params object[] args)
        {
            var logWriter = this.ServiceProvider.GetService<ILogWriter>();

            if (logWriter == null)
            {
                return;
            }

            var logEntry = new LogEntry
            {
                Severity = LogSeverity.Information,
                Message = string.Format(format, args),
                EngineType = EngineType,
                Dataset = dataset.Identifier,
                Operation = UpgradeOperation,
                Duration = duration
            };

            logWriter.Write(logEntry);
        }

        private async Task MarkAsRoleEnabled(System.Security.SecureString accessToken, IDataset dataset, string groupId)
        {
            this.CurrentVersionMetadata.IsRolesEnabled = true;
            await this.WriteCurrentVersionMetadata(accessToken, groupId);
        }
    }
}
