namespace Sage.Data.Exchange.Engine
{
    using System;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// The engine types; the name is the command line's engine type
    /// </summary>
    public enum EngineType
    {
        DataSync,
        Source,
        Publish,
        BackupAgeMonitor,
        Backup
    }

    /// <summary>
    /// Marks a public method of an engine as an operation the command line can name
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EngineOperationAttribute : Attribute
    {
        /// <summary>
        /// No log row on success
        /// </summary>
        public bool NoLogSuccess { get; set; }

        /// <summary>
        /// The result goes to standard output as it is, instead of "Ok: Complete."
        /// </summary>
        public bool WriteResultToStandardOutput { get; set; }

        /// <summary>
        /// The kind of scheduled job that runs this operation, or null
        /// </summary>
        public string JobType { get; set; }
    }

    public class PersistentScheduledTask : IPersistentScheduledTask
    {
        /// <summary>
        /// The object store domain the registered tasks are kept in
        /// </summary>
        public const string StoreDomain = "ScheduledTasks";

        public PersistentScheduledTask(string id, string[] arguments, TimeSpan? interval, DateTime? start, PlatformTaskSchedule schedule)
        {
            Id = id;
            Arguments = arguments;
            Interval = interval;
            Start = start;
            Schedule = schedule;
        }

        public string Id { get; }

        public string[] Arguments { get; }

        public TimeSpan? Interval { get; }

        public DateTime? Start { get; }

        public PlatformTaskSchedule Schedule { get; }
    }
}
