namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Collections.Generic;

    public interface IBackupProcessor
    {
        IBackup CreateBackup(IDataset dataset);
    }

    public interface IBackup
    {
        /// <summary>
        /// The files the last run wrote
        /// </summary>
        IList<string> Files { get; }

        bool Run(INotifyProgress progress, out string notificationText);
    }

    public interface INotifyProgress
    {
        void UpdateProgress(int progress, string status, string message);
    }

    /// <summary>
    /// One backup of a dataset: its run writes files and lists them in <see cref="FilesList"/>
    /// </summary>
    public abstract class Backup : IBackup
    {
        protected Backup()
        {
            FilesList = new List<string>();
        }

        public IList<string> Files => FilesList;

        protected List<string> FilesList { get; }

        public bool Run(INotifyProgress progress, out string notificationText)
        {
            FilesList.Clear();
            return OnRun(progress, out notificationText);
        }

        protected abstract bool OnRun(INotifyProgress progress, out string notificationText);
    }

    public abstract class BackupProcessor : IBackupProcessor
    {
        protected BackupProcessor(Sage.Data.Exchange.BackupAppService appService)
        {
            AppService = appService;
        }

        protected Sage.Data.Exchange.BackupAppService AppService { get; }

        public abstract IBackup CreateBackup(IDataset dataset);
    }

    /// <summary>
    /// A job kept for the platform scheduler: it re-runs the client with <see cref="Arguments"/>
    /// </summary>
    public interface IPersistentScheduledTask
    {
        string Id { get; }

        string[] Arguments { get; }

        TimeSpan? Interval { get; }

        DateTime? Start { get; }

        PlatformTaskSchedule Schedule { get; }
    }

    /// <summary>
    /// A configured run time: on the given days (every day when empty) at the given time of day
    /// </summary>
    public class PlatformTaskSchedule
    {
        public DayOfWeek[] Days { get; set; }

        public TimeSpan TimeOfDay { get; set; }
    }
}
