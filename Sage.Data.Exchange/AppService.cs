namespace Sage.Data.Exchange
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Sage.Data.Exchange.Engine;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// Base of an app adapter's services: ids, datasets, scheduled tasks and the connectivity adapter per dataset
    /// </summary>
    public abstract class AppService
    {
        protected AppService(AppAdapter appAdapter)
        {
            AppAdapter = appAdapter;
        }

        public AppAdapter AppAdapter { get; }

        public string Id => OnGetId();

        public IEnumerable<IDataset> GetDatasets()
        {
            return OnGetDatasets();
        }

        /// <summary>
        /// The id of the connectivity adapter the dataset is exchanged through
        /// </summary>
        public string GetConnectivityAdapter(IDataset dataset)
        {
            return OnGetConnectivityAdapter(dataset);
        }

        public IEnumerable<IPersistentScheduledTask> GetPersistentScheduledTasks()
        {
            return OnGetPersistentScheduledTasks();
        }

        public TService GetService<TService>() where TService : class
        {
            return AppAdapter?.GetService<TService>();
        }

        public void Initialise()
        {
            OnInitialise();
        }

        public void Uninitialise()
        {
            OnUninitialise();
        }

        protected abstract string OnGetId();

        protected abstract string OnGetName();

        protected abstract string OnGetDescription();

        protected abstract IEnumerable<IDataset> OnGetDatasets();

        protected abstract string OnGetConnectivityAdapter(IDataset dataset);

        protected virtual void OnInitialise()
        {
        }

        protected virtual void OnUninitialise()
        {
        }

        protected virtual IEnumerable<IPersistentScheduledTask> OnGetPersistentScheduledTasks()
        {
            return Enumerable.Empty<IPersistentScheduledTask>();
        }

        /// <summary>
        /// Builds the task that runs the operation for the dataset as a scheduled job
        /// </summary>
        protected IPersistentScheduledTask CreateTask(
            IDataset dataset, string engineType, string operation, string jobType, int index,
            TimeSpan? interval, DateTime? start, PlatformTaskSchedule schedule)
        {
            string id = string.Join("#", Id, dataset.Identifier, jobType, index);
            return new PersistentScheduledTask(
                id,
                new[] { engineType, operation, "/app:" + AppAdapter?.Id, "/dataset:" + dataset.Identifier, "/job:" + id + "," + jobType },
                interval,
                start,
                schedule);
        }
    }

    /// <summary>
    /// The application side of DataSync: the data to upload and the verbs to apply
    /// </summary>
    public abstract class DataSyncAppService : AppService, IDataSyncAppService
    {
        protected DataSyncAppService(AppAdapter appAdapter)
            : base(appAdapter)
        {
        }

        public AdapterCapabilities Capabilities => OnGetCapabilities();

        public IDataSyncExtractor GetExtractor()
        {
            return OnGetExtractor();
        }

        public IDataSyncVerbWriter GetVerbWriter()
        {
            return OnGetVerbWriter();
        }

        protected abstract IDataSyncExtractor OnGetExtractor();

        protected abstract IDataSyncVerbWriter OnGetVerbWriter();

        protected abstract AdapterCapabilities OnGetCapabilities();

        /// <summary>
        /// Registers the dataset's refresh task again, e.g. after a configuration change
        /// </summary>
        protected void UpdateDataRefreshTask(IDataset dataset, TimeSpan interval, DateTime? start)
        {
            IPersistentScheduledTask task = GetDataRefreshTask(dataset, interval, start);
            GetService<IObjectStore>()?.SetValue(PersistentScheduledTask.StoreDomain, task.Id, task);
        }

        /// <summary>
        /// The task that runs the DataSync upload of the dataset every interval from start
        /// </summary>
        protected IPersistentScheduledTask GetDataRefreshTask(IDataset dataset, TimeSpan interval, DateTime? start)
        {
            return CreateTask(dataset, nameof(EngineType.DataSync), nameof(DataSyncEngine.Sync), DataSyncEngine.DataRefreshJob, 0, interval, start, null);
        }
    }

    /// <summary>
    /// The application side of Backup: the backup processor and the notification addresses
    /// </summary>
    public abstract class BackupAppService : AppService
    {
        protected BackupAppService(AppAdapter appAdapter)
            : base(appAdapter)
        {
        }

        public IBackupProcessor GetBackupProcessor()
        {
            return OnGetBackupProcessor();
        }

        public List<string> GetToNotificationAddresses(IDataset dataset)
        {
            return OnToNotificationAddresses(dataset);
        }

        public List<string> GetCcNotificationAddresses(IDataset dataset)
        {
            return OnCcNotificationAddresses(dataset);
        }

        protected abstract IBackupProcessor OnGetBackupProcessor();

        protected abstract List<string> OnToNotificationAddresses(IDataset dataset);

        protected abstract List<string> OnCcNotificationAddresses(IDataset dataset);

        /// <summary>
        /// One backup task of the dataset per configured schedule
        /// </summary>
        protected IEnumerable<IPersistentScheduledTask> GetDataBackupTasks(IDataset dataset, PlatformTaskSchedule[] schedules)
        {
            return (schedules ?? new PlatformTaskSchedule[0]).Select((schedule, i) =>
                CreateTask(dataset, nameof(EngineType.Backup), nameof(BackupEngine.Backup), BackupEngine.BackupJob, i, null, null, schedule)).ToList();
        }
    }

    /// <summary>
    /// The queries the DataSync upload runs
    /// </summary>
    public abstract class DataSyncExtractor<TAppService> : IDataSyncExtractor
        where TAppService : DataSyncAppService
    {
        protected DataSyncExtractor(TAppService appService)
        {
            AppService = appService;
        }

        protected TAppService AppService { get; }

        public IEnumerable<IDataQuery> GetQueries()
        {
            return OnGetQueries();
        }

        protected abstract IEnumerable<IDataQuery> OnGetQueries();
    }
}
