namespace Sage.Data.Exchange.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// Writes each log entry as one row of the storage's log table, then hands it to the next writer if any
    /// </summary>
    public class DbLogWriter : ILogWriter
    {
        private readonly ILogWriter _next;
        private readonly SQLiteStorage _storage;

        public DbLogWriter(ILogWriter next, SQLiteStorage storage)
        {
            _next = next;
            _storage = storage;
        }

        public void Write(ILogEntry entry)
        {
            using (var connection = _storage.OpenConnection())
            {
                SQLiteStorage.Execute(
                    connection,
                    "INSERT INTO Log (Time, Severity, AppAdapter, ConnectivityAdapter, Dataset, EngineType, Operation, Message, StackTrace, ApplicationCode, DurationMs) " +
                    "VALUES ($p0, $p1, $p2, $p3, $p4, $p5, $p6, $p7, $p8, $p9, $p10)",
                    DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    LogEntry.GetSeverityName(entry.Severity),
                    entry.AppAdapter,
                    entry.ConnectivityAdapter,
                    entry.Dataset,
                    entry.EngineType,
                    entry.Operation,
                    entry.Message,
                    entry.StackTrace,
                    entry.ApplicationCode,
                    entry.Duration.TotalMilliseconds);
            }

            _next?.Write(entry);
        }
    }

    /// <summary>
    /// Traces each log entry; the trace listeners decide where it goes (the database unless the logs say nodb)
    /// </summary>
    public class TraceLogWriter : ILogWriter
    {
        public void Write(ILogEntry entry)
        {
            Trace.Write(entry);
        }
    }

    /// <summary>
    /// Writes traced log entries, and traced events as log entries
    /// </summary>
    public class LogTraceListener : TraceListener
    {
        private readonly ILogWriter _writer;

        public LogTraceListener(ILogWriter writer)
        {
            _writer = writer;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            _writer.Write(new LogEntry { Message = message, Severity = GetSeverity(eventType) });
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public override void Write(object o)
        {
            if (o is ILogEntry entry)
            {
                _writer.Write(entry);
            }
        }

        public override void WriteLine(object o)
        {
            Write(o);
        }

        // Plain text Write/WriteLine calls are progress chatter, not log entries.
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        private static LogSeverity GetSeverity(TraceEventType eventType)
        {
            switch (eventType)
            {
                case TraceEventType.Critical:
                    return LogSeverity.Critical;
                case TraceEventType.Error:
                    return LogSeverity.Error;
                case TraceEventType.Warning:
                    return LogSeverity.Warning;
                case TraceEventType.Information:
                    return LogSeverity.Information;
                default:
                    return LogSeverity.Verbose;
            }
        }
    }

    public static class LogManager
    {
        /// <summary>
        /// Installs the trace listeners named by the log types: "console" traces to standard error.
        /// Other names (such as "nodb", which the client reads) install nothing here.
        /// </summary>
        public static void SetupLogging(IEnumerable<string> logTypes)
        {
            foreach (string logType in logTypes)
            {
                if (string.Equals(logType, "console", StringComparison.OrdinalIgnoreCase))
                {
                    SetupLogging(new ConsoleTraceListener(true));
                }
            }
        }

        public static void SetupLogging(TraceListener listener)
        {
            Trace.Listeners.Add(listener);
        }
    }
}
