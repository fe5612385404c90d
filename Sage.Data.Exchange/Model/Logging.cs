namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The engine's database
    /// </summary>
    public interface IDbStorage
    {
    }

    /// <summary>
    /// The last uploaded version of each row, by cache name, adapter, dataset, query and category
    /// </summary>
    public interface IObjectCache
    {
        /// <summary>
        /// Deletes the context query's rows, or all the dataset's rows when the context has no query
        /// </summary>
        void DeleteObjects(DataContext context);
    }

    /// <summary>
    /// The row ids uploaded so far, by cache name, adapter, dataset, query and category
    /// </summary>
    public interface IIdCache
    {
        void MarkAsTouched(DataContext context, IEnumerable<string> ids);

        bool HasState(DataContext context);

        IEnumerable<string> GetUntouched(DataContext context, IEnumerable<string> touched);

        void Remove(DataContext context, IEnumerable<string> ids);

        void RemoveQuery(DataContext context);

        void RemoveAll(DataContext context);
    }

    public interface ILogWriter
    {
        void Write(ILogEntry entry);
    }

    public interface ILogEntry
    {
        string AppAdapter { get; }

        string ConnectivityAdapter { get; }

        TimeSpan Duration { get; }

        string Dataset { get; }

        string EngineType { get; }

        string Operation { get; }

        string Message { get; }

        LogSeverity Severity { get; }

        string StackTrace { get; }

        string ApplicationCode { get; }
    }

    public class LogEntry : ILogEntry
    {
        public string AppAdapter { get; set; }

        public string ConnectivityAdapter { get; set; }

        public TimeSpan Duration { get; set; }

        public string Dataset { get; set; }

        public string EngineType { get; set; }

        public string Operation { get; set; }

        public string Message { get; set; }

        public LogSeverity Severity { get; set; }

        public string StackTrace { get; set; }

        public string ApplicationCode { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2} {3}: {4}", GetSeverityName(Severity), EngineType, Operation, Dataset, Message);
        }

        /// <summary>
        /// The severity's name; Info and Information are one value, named Information
        /// </summary>
        public static string GetSeverityName(LogSeverity severity)
        {
            return severity == LogSeverity.Information ? nameof(LogSeverity.Information) : severity.ToString();
        }
    }

    public enum LogSeverity
    {
        Verbose,
        Information,
        Info = Information,
        Warning,
        Error,
        Critical
    }
}
