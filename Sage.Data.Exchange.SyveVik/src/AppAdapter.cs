using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// The app adapter of the accounting program: its DataSync and Backup services and their settings,
    /// kept as JSON in the engine's object store.
    /// </summary>
    public class AppAdapter : Sage.Data.Exchange.AppAdapter
    {
        private const string ConfigDomain = "SyveVikAppAdapter";
        private const string ConfigKey = "Config";
        private const string DefaultConnectivityAdapterId = "Sage.Data.Exchange.GraphExcelAPI";

        private readonly DataSyncAppService _dataSyncAppService;
        private readonly BackupAppService _backupAppService;

        public AppAdapter()
        {
            _dataSyncAppService = new DataSyncAppService(this);
            _backupAppService = new BackupAppService(this);
        }

        protected override string OnGetId()
        {
            return "SyveVik";
        }

        protected override IEnumerable<AppService> OnGetAppServices()
        {
            return new AppService[] { _dataSyncAppService, _backupAppService };
        }

        /// <summary>
        /// The saved settings, with a data source added for each company of the company list that has none;
        /// null when the engine has no object store.
        /// </summary>
        public Config GetConfig()
        {
            IObjectStore store = GetService<IObjectStore>();
            if (store == null)
            {
                return null;
            }

            if (!store.TryGetValue(ConfigDomain, ConfigKey, out Config config))
            {
                config = new Config();
            }

            List<DataSource> dataSources = (config.DataSources ?? new DataSource[0]).ToList();
            foreach (CompanyIdentifier companyIdentifier in _dataSyncAppService.Session.CompanyList())
            {
                string identifier = CommonHelper.GetDataSourceIdentifier(companyIdentifier.Guid.ToString(), companyIdentifier.Path);
                if (!dataSources.Any(x => string.Compare(x.Identifier, identifier, true) == 0))
                {
                    dataSources.Add(new DataSource(companyIdentifier, DefaultConnectivityAdapterId));
                }
            }

            config.DataSources = dataSources.ToArray();
            return config;
        }

        /// <summary>
        /// Saves the settings and, unless skipped, registers the data refresh tasks again.
        /// </summary>
        public void SaveConfig(Config config, bool skipTaskManagerUpdate)
        {
            config.LastModified = DateTime.UtcNow;
            GetService<IObjectStore>().SetValue(ConfigDomain, ConfigKey, config);
            if (!skipTaskManagerUpdate)
            {
                _dataSyncAppService.OnConfigChanged(config);
            }
        }
    }
}
