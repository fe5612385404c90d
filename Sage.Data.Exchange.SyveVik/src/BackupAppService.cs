/*
 * Adapts the base backup service to this app's configuration by looking up each dataset's
 * notification addresses, connectivity adapter and scheduled backups in the config's data sources,
 * matched by identifier. Datasets are built only from data sources with backup turned on. The
 * scheduled tasks combine the base service's own tasks with the backups of each such dataset. One
 * processor is created in the constructor and returned on every request.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.Data.Exchange.SyveVik.Properties;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik
{
    internal class BackupAppService : Sage.Data.Exchange.BackupAppService
    {
        private BackupProcessor BackupProcessor { get; set; }

        public BackupAppService(AppAdapter appAdapter) : base(appAdapter)
        {
            BackupProcessor = new BackupProcessor(this);
        }

        protected AppAdapter MyAppAdapter
        {
            get { return (AppAdapter)AppAdapter; }
        }

        protected override IBackupProcessor OnGetBackupProcessor()
        {
            return BackupProcessor;
        }

        protected override List<string> OnToNotificationAddresses(IDataset dataset)
        {
            // First throws when no data source has the dataset's identifier, and a null address
            // list is swapped for an empty one so callers never receive null.
            List<string> addresses = GetConfig().DataSources.First(ds => ds.Identifier == dataset.Identifier).ToNotificationAddresses;
            return addresses == null ? new List<string>() : addresses;
        }

        protected override List<string> OnCcNotificationAddresses(IDataset dataset)
        {
            List<string> addresses = GetConfig().DataSources.First(ds => ds.Identifier == dataset.Identifier).CcNotificationAddresses;
            return addresses == null ? new List<string>() : addresses;
        }

        protected override IEnumerable<IDataset> OnGetDatasets()
        {
            List<IDataset> datasets = new List<IDataset>();

            Config myConfig = GetConfig();
            // A missing config gives an empty dataset list rather than an exception.
            if (myConfig != null)
            {
                foreach (var dataSource in myConfig.DataSources)
                {
                    if (dataSource.UseBackup)
                        datasets.Add(new SyveVikBackupDataset(dataSource));
                }
            }
            return datasets;
        }

        protected override string OnGetDescription()
        {
            return "Sage Data Backup Adapter for Sage 50 US";
        }

        protected override string OnGetId()
        {
            return "Sage.Data.Exchange.SyveVik.BackupAppService";
        }

        protected override string OnGetName()
        {
            return "Sage 50 US Backup Adapter";
        }

        protected override string OnGetConnectivityAdapter(IDataset dataset)
        {
            // Uses the same identifier lookup as the address methods, so it also throws when no
            // data source matches.
            return GetConfig().DataSources.First(ds => ds.Identifier == dataset.Identifier).BackupConnectivityAdapter;
        }

        public Config GetConfig()
        {
            return MyAppAdapter.GetConfig();
        }

        protected override IEnumerable<IPersistentScheduledTask> OnGetPersistentScheduledTasks()
        {
            List<IPersistentScheduledTask> tasks = new List<IPersistentScheduledTask>();

            tasks.AddRange(base.OnGetPersistentScheduledTasks());

            Config config = MyAppAdapter.GetConfig();

            // Datasets come from GetDatasets, so only data sources with backup turned on add
            // scheduled backup tasks.
            foreach (IDataset dataset in GetDatasets())
            {

                DataSource ds = config.DataSources.Where(x => x.Identifier == dataset.Identifier).FirstOrDefault();

                tasks.AddRange(GetDataBackupTasks(dataset, ds.ScheduledBackups));

            }
            return tasks;
        }
    }
}
