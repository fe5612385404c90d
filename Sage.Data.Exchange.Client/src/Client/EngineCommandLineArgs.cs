/*
 * Parses the command line into the engine type and operation (the only two words not starting with
 * "/") and into switch values. Each "/name:value" word is split at its first colon, its name
 * lowercased and applied by SetSwitch, and a name neither known nor ignored raises an
 * ArgumentException carrying the usage text. A repeated switch overwrites the earlier value,
 * except /parameters, whose files add to one shared dictionary.
 */
namespace Sage.Data.Exchange.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The command line: the engine type and the operation, then /name:value switches
    /// </summary>
    public class EngineCommandLineArgs
    {
        /// <summary>
        /// Accepted without error and otherwise dropped; matched ignoring case, and their values
        /// are never read.
        /// </summary>
        private static readonly string[] IgnoredSwitches = { "project", "projectPath", "projectDel", "delConfig", "profile", "createShadowCopy", "suppressShadowCopy" };

        public EngineCommandLineArgs(string[] args)
        {
            var positional = new List<string>();
            foreach (string arg in args)
            {
                // Positional words are kept in order, so "Sales Import" gives engine type "Sales"
                // and operation "Import".
                if (!arg.StartsWith("/"))
                {
                    positional.Add(arg);
                    continue;
                }

                // Only the first colon splits, so "/path:C:\db.sqlite" gives name "path" and value
                // "C:\db.sqlite"; a word with no colon gets a null value.
                int colon = arg.IndexOf(':');
                string name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
                string value = colon < 0 ? null : arg.Substring(colon + 1);
                // Lowercasing lets "/Path:x" reach the "path" case; SetSwitch runs first, so a
                // known switch is applied before the ignore list is consulted.
                if (!SetSwitch(name.ToLowerInvariant(), value) && !IgnoredSwitches.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    throw UsageError(string.Format("Unknown switch '{0}'.", arg));
                }
            }

            // Counted after every switch is read, so a bad switch is reported before a missing
            // operation.
            if (positional.Count != 2)
            {
                throw UsageError("An engine type and an operation are required.");
            }

            EngineType = positional[0];
            Operation = positional[1];
        }

        public string EngineType { get; }

        public string Operation { get; }

        /// <summary>
        /// The log sinks: "console" traces to standard error, "nodb" writes no database log
        /// </summary>
        public IEnumerable<string> Logs { get; private set; } = new string[0];

        /// <summary>
        /// The engine's database file, or null for the default one
        /// </summary>
        public string DatabasePath { get; private set; }

        /// <summary>
        /// The dataset identifier from /dataset, matched ignoring case against the app service's
        /// datasets.
        /// </summary>
        public string Dataset { get; private set; }

        /// <summary>
        /// The app adapter (or app service) id
        /// </summary>
        public string AppAdapter { get; private set; }

        /// <summary>
        /// Connectivity adapter id from /conn; when absent the adapter is taken from the app
        /// service for the dataset.
        /// </summary>
        public string ConnectivityAdapter { get; private set; }

        /// <summary>
        /// The payload, e.g. a configuration as JSON
        /// </summary>
        public string Payload { get; private set; }

        /// <summary>
        /// Named operation parameters, from the "name: value" lines of the parameters file
        /// </summary>
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Milliseconds between checks on the monitored child; null unless /listener was given, and
        /// always positive when set.
        /// </summary>
        public int? ListenerInterval { get; private set; }

        /// <summary>
        /// Milliseconds before the child is ended; 0 when /listener has no second number, which
        /// ChildMonitor treats as no limit.
        /// </summary>
        public int ListenerWait { get; private set; }

        /// <summary>
        /// Set by /monitoredChild, which ChildMonitor appends when it starts the child, so the
        /// child does not start another.
        /// </summary>
        public bool IsMonitoredChild { get; private set; }

        /// <summary>
        /// The second comma-separated item of /job; compared ignoring case with the operation's
        /// JobType.
        /// </summary>
        public string JobType { get; private set; }

        private bool SetSwitch(string name, string value)
        {
            switch (name)
            {
                case "logs":
                    // Unlike the other valued switches, /logs may be empty: Split turns a null
                    // value into an empty list.
                    Logs = Split(value);
                    return true;
                case "path":
                    DatabasePath = Required(name, value);
                    return true;
                case "dataset":
                    Dataset = Required(name, value);
                    return true;
                case "app":
                    AppAdapter = Required(name, value);
                    return true;
                case "conn":
                    ConnectivityAdapter = Required(name, value);
                    return true;
                case "payload":
                    Payload = Required(name, value);
                    return true;
                case "parameters":
                    ReadParameters(Required(name, value));
                    return true;
                case "listener":
                    // "/listener:1000,60000" gives interval 1000 and wait 60000; "/listener:500"
                    // gives interval 500 and wait 0.
                    string[] times = Split(Required(name, value));
                    ListenerInterval = ParseNumber(times[0]);
                    ListenerWait = times.Length > 1 ? ParseNumber(times[1]) : 0;
                    return true;
                case "monitoredchild":
                    IsMonitoredChild = true;
                    return true;
                case "job":
                    // "/job:sync,import" sets JobType to "import"; a single item leaves it null.
                    string[] job = Split(Required(name, value));
                    JobType = job.ElementAtOrDefault(1);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Lines are trimmed, and blank and "#" lines skipped; "region: 'EU'" stores "EU" under
        /// "region", and a later line with the same name (any case) overwrites it. Errors reading
        /// the file propagate as they are, not as usage errors.
        /// </summary>
        private void ReadParameters(string file)
        {
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                int colon = line.IndexOf(':');
                // Rejects both a line with no colon and one starting with a colon, since the name
                // would be empty.
                if (colon <= 0)
                {
                    throw UsageError(string.Format("The parameters line '{0}' is not 'name: value'.", line));
                }

                Parameters[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim().Trim('"', '\'');
            }
        }

        private static string[] Split(string value)
        {
            // Empty entries are removed before trimming, so " , a" yields "" and "a".
            return (value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
        }

        private static int ParseNumber(string value)
        {
            // Zero, negatives and non-numbers are all rejected; Main sets the invariant culture
            // before parsing, so the machine's locale does not change what parses.
            if (!int.TryParse(value, out int number) || number <= 0)
            {
                throw UsageError(string.Format("'{0}' is not a number of milliseconds.", value));
            }

            return number;
        }

        private static string Required(string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw UsageError(string.Format("The switch '/{0}' needs a value.", name));
            }

            return value;
        }

        private static ArgumentException UsageError(string message)
        {
            // Every usage error ends with the full usage text after a line break.
            return new ArgumentException(message + Environment.NewLine + Properties.Resources.Usage);
        }
    }
}
