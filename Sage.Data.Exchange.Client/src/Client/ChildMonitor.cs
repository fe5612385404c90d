namespace Sage.Data.Exchange.Client
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using Sage.Data.Exchange.Utilities;

    /// <summary>
    /// With /listener, runs the engine in a child process and watches it every interval, ending it after the wait
    /// </summary>
    public class ChildMonitor
    {
        public const string ChildArgument = "/monitoredChild";
        private readonly string[] _rawArgs;
        private readonly EngineCommandLineArgs _args;

        public ChildMonitor(string[] rawArgs, EngineCommandLineArgs args)
        {
            _rawArgs = rawArgs;
            _args = args;
        }

        public bool ShouldLaunchMonitoredChild => _args.ListenerInterval != null && !_args.IsMonitoredChild;

        /// <summary>
        /// Runs the child and returns its exit code; a child still running after the wait is ended and a TimeoutException thrown
        /// </summary>
        public int RunMonitoredChild()
        {
            string exe = new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath; // the original, not the shadow copy
            string[] args = _rawArgs.Concat(new[] { ChildArgument }).ToArray();
            bool mono = Type.GetType("Mono.Runtime") != null;
            var startInfo = new ProcessStartInfo(
                mono ? Process.GetCurrentProcess().MainModule.FileName : exe,
                ShadowRunner.GetArgumentString(mono ? new[] { exe }.Concat(args).ToArray() : args))
            {
                UseShellExecute = false
            };

            using (Process child = Process.Start(startInfo))
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!child.WaitForExit(_args.ListenerInterval.Value))
                {
                    if (_args.ListenerWait > 0 && watch.ElapsedMilliseconds >= _args.ListenerWait)
                    {
                        child.Kill();
                        child.WaitForExit();
                        throw new TimeoutException(string.Format("The engine did not finish within {0} ms.", _args.ListenerWait));
                    }
                }

                return child.ExitCode;
            }
        }
    }
}
