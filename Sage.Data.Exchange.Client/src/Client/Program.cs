/*
 * Entry point: fixes the invariant culture, then lets ShadowRunner decide whether to copy and run
 * elsewhere, run in a shadowed domain, or run here through MainWorker. MainWorker parses the
 * arguments, may hand the run to a monitored child process, otherwise opens SQLite storage, sets
 * up logging and calls the engine's operation. Any exception there becomes the full text on
 * standard error, an EngineError as JSON on standard output and exit code 1. InvokeEngine writes a
 * log entry for the run, prints the result or a completion line, rethrows failures as
 * ApplicationCodeException where needed and disposes disposable parameter values.
 */
namespace Sage.Data.Exchange.Client
{
    using Newtonsoft.Json;
    using Sage.Data.Exchange.Engine;
    using Sage.Data.Exchange.Model;
    using Sage.Data.Exchange.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using Environment = System.Environment;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    class Program
    {
        static int Main(string[] args)
        {
            // Both the current thread and new threads use the invariant culture, so number parsing
            // and result formatting do not depend on the machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            ShadowRunner shadowRunner = new ShadowRunner(args, shadowByDefault: false);

            // CopyAndRun's outcome is not passed on: this process exits with 0 once it returns.
            if (shadowRunner.ShouldCopyAndRun)
            {
                shadowRunner.CopyAndRun(args);
                return 0;
            }

            if (shadowRunner.ShouldLaunchShadowedDomain)
            {
                return shadowRunner.ShadowAndRun(args);
            }

            // Set up before MainWorker, so it is in place before any engine code runs.
            shadowRunner.SetupAssemblyResolver();
            return MainWorker(args);
        }

        public static int MainWorker(string[] args)
        {
            try
            {
                // Parse errors thrown here reach the catch below with the usage text in their
                // message.
                EngineCommandLineArgs processedArgs = new EngineCommandLineArgs(args);

                // The parent returns the child's exit code and skips storage and engine; the
                // child, carrying /monitoredChild, passes this check and runs the engine itself.
                if (RunsAsChildProcess(args, processedArgs, out int exitCode))
                {
                    return exitCode;
                }

                SQLiteStorage storage = GetStorage(processedArgs);
                SetupLogging(processedArgs, storage);

                InvokeEngine(processedArgs, storage);

                return 0;
            }
            catch (Exception ex)
            {
                // Standard error gets the full exception text, standard output only the JSON
                // error, so a caller reading standard output can parse it.
                Console.Error.WriteLine(ex.ToString());
                Console.Error.WriteLine();
                Console.Out.WriteLine(
                    JsonSerializerHelper.Serialize(
                        new EngineError(ex)));
                return 1;
            }
        }

        public static void InvokeEngine(EngineCommandLineArgs processedArgs, SQLiteStorage storage)
        {
            // The core engine is disposed after the finally below has disposed the parameter
            // values.
            using (DataExchangeCoreEngine coreEngine = new DataExchangeCoreEngine(
                GetServiceProvider(processedArgs, storage)))
            {
                IEngine engine = coreEngine.GetInitialisedEngine(processedArgs.EngineType);

                if (engine == null)
                {
                    throw new ArgumentException(
                        string.Format(Properties.Resources.EngineNotFound, processedArgs.EngineType));
                }

                InternalEngineInvoker invoker = new InternalEngineInvoker(engine, processedArgs.Operation);

                // Built outside the try below, so a failure here (unknown dataset, job type
                // mismatch) writes no log entry and goes straight to MainWorker's catch.
                var parameters = ConstructParameters(coreEngine, processedArgs, invoker);
                ILogWriter logWriter = coreEngine.GetService<ILogWriter>();

                // The logged duration runs from here to the moment each log entry is built.
                DateTime startTime = DateTime.Now;

                try
                {

                    object result = invoker.Invoke(parameters);

                    // Suppresses only the success entry; failures are logged regardless.
                    if (!invoker.NoLogSuccess)
                    {
                        logWriter.Write(
                            GetLogEntry(
                                processedArgs, invoker, DateTime.Now - startTime));
                    }

                    if (invoker.WriteResultToStandardOutput)
                    {
                        // direct output, nothing else
                        Console.Out.Write("{0}", result);
                    }
                    else
                    {
                        Console.WriteLine(Properties.Resources.OkComplete);
                    }
                }
                catch (TargetInvocationException ex)
                {
                    // The inner exception is the operation's own, so the log and rethrow show it
                    // and not the reflection wrapper.
                    logWriter.Write(
                        GetLogEntry(
                            processedArgs, invoker, DateTime.Now - startTime, ex.InnerException));

                    ThrowFailedException(ex.InnerException);
                }
                catch (Exception ex)
                {
                    // Also catches task faults rethrown by Invoke and anything thrown while
                    // writing the success entry or the output, logging each as a failure.
                    logWriter.Write(
                        GetLogEntry(
                            processedArgs, invoker, DateTime.Now - startTime, ex));

                    ThrowFailedException(ex);
                }
                finally
                {
                    // Runs on success and failure alike, after the log entry is written.
                    DisposeParameters(parameters);
                }
            }
        }

        private static ILogEntry GetLogEntry(
            EngineCommandLineArgs processedArgs,
            InternalEngineInvoker invoker,
            TimeSpan elapsedTime,
            Exception ex = null)
        {
            return new LogEntry
            {
                AppAdapter = processedArgs.AppAdapter,
                ConnectivityAdapter = processedArgs.ConnectivityAdapter,
                Duration = elapsedTime,
                Dataset = processedArgs.Dataset,
                EngineType = processedArgs.EngineType,
                Operation = processedArgs.Operation,
                Message = GetMessage(processedArgs, ex),
                Severity = GetSeverity(processedArgs, ex),
                StackTrace = GetStackTrace(processedArgs, ex),
                ApplicationCode = GetApplicationCode(processedArgs, ex)
            };
        }

        private static string GetApplicationCode(EngineCommandLineArgs processedArgs, Exception ex)
        {
            // Null on success and for every exception other than ApplicationCodeException.
            return (ex as ApplicationCodeException)?.ApplicationCode;
        }

        private static string GetStackTrace(EngineCommandLineArgs processedArgs, Exception ex)
        {
            return ex?.StackTrace;
        }

        private static string GetMessage(EngineCommandLineArgs processedArgs, Exception ex)
        {
            if (ex == null)
            {
                return string.Format(Properties.Resources.Completed);
            }
            else
            {
                return string.Format(Properties.Resources.FailedFormat, ex.Message);
            }
        }

        private static LogSeverity GetSeverity(EngineCommandLineArgs processedArgs, Exception ex)
        {
            if (ex == null)
            {
                return LogSeverity.Information;
            }
            else
            {
                // Every failure is logged as Critical; there is no lesser failure level.
                return LogSeverity.Critical;
            }
        }

        /// <summary>
        /// Returns a string from the value of the first parameter whose declared type is exactly
        /// TParameter (a subtype does not match); null when there is no such parameter, no supplied
        /// value or a value of another type.
        /// </summary>
        private static string GetLogParameter<TParameter>(
            InternalEngineInvoker invoker,
            Dictionary<string, object> parameterValues,
            Func<TParameter, string> getResult)
            where TParameter : class
        {
            // Can only log first parameter of type
            InternalEngineParameter logParameter =
                invoker.Parameters.FirstOrDefault(p => p.Type == typeof(TParameter));

            if (logParameter == null)
            {
                return null;
            }

            if (!parameterValues.TryGetValue(logParameter.Name, out object parameterValue))
            {
                return null;
            }

            TParameter param = parameterValue as TParameter;

            if (param == null)
            {
                return null;
            }

            return getResult(param);
        }

        private static Dictionary<string, object> ConstructParameters(
            DataExchangeCoreEngine coreEngine,
            EngineCommandLineArgs processedArgs,
            InternalEngineInvoker invoker)
        {
            Dictionary<string, object> result =
                new Dictionary<string, object>();

            InternalEngineParameterFactory factory =
                new InternalEngineParameterFactory(coreEngine, processedArgs);

            foreach (var param in invoker.Parameters)
            {
                // The job type is checked once per parameter, so an operation with no parameters
                // runs without the /job check.
                object value = factory.CreateParameterValue(param, invoker.Parameters, invoker.JobType);

                // Leaving nulls out makes Invoke use the parameter's default instead of passing
                // null.
                if (value != null)
                {
                    result[param.Name] = value;
                }
            }

            return result;
        }

        private static IServiceProvider GetServiceProvider(EngineCommandLineArgs processedArgs, SQLiteStorage storage)
        {
            // A null storage gives the core engine a null service provider.
            if (storage == null)
            {
                return null;
            }
            return new DataExchangeRealServiceProvider(storage);
        }

        private static SQLiteStorage GetStorage(EngineCommandLineArgs processedArgs)
        {
            // Without /path the null path is passed on as it is.
            return SQLiteStorage.GetNewInstance(processedArgs.DatabasePath);
        }

        private static void SetupLogging(EngineCommandLineArgs processedArgs, SQLiteStorage storage)
        {
            // The /logs names are passed on unchanged; the database listener below is added unless
            // one of them is "nodb" in any case.
            LogManager.SetupLogging(processedArgs.Logs);

            if (!processedArgs.Logs.Any(logType =>
                    string.Equals("nodb", logType, StringComparison.InvariantCultureIgnoreCase)))
            {
                LogManager.SetupLogging(
                    new LogTraceListener(new DbLogWriter(null, storage)));
            }
        }

        private static void DisposeParameters(Dictionary<string, object> parameters)
        {
            foreach (var param in parameters.Values)
            {
                // Only values that implement IDisposable are disposed; the rest are left alone.
                IDisposable disp = param as IDisposable;

                if (disp != null)
                {
                    disp.Dispose();
                }
            }
        }

        private static void ThrowFailedException(Exception ex)
        {
            // ApplicationCodeException and AggregateException are rethrown as they are with their
            // original stack; the return lines are never reached.
            if (ex is ApplicationCodeException)
            {
                ExceptionDispatchInfo.Capture(ex).Throw();
                return;
            }

            if (ex is AggregateException)
            {
                ExceptionDispatchInfo.Capture(ex).Throw();
                return;
            }

            // Anything else is wrapped with the same message and the original as inner exception,
            // so EngineError then reports ApplicationCodeException's type name.
            throw new ApplicationCodeException(
                ex.Message, innerException: ex);
        }

        private static bool RunsAsChildProcess(string[] rawArgs, EngineCommandLineArgs processedArgs, out int exitCode)
        {
            // Built from the raw words so the child receives the same command line plus
            // /monitoredChild.
            ChildMonitor childMonitor = new ChildMonitor(rawArgs, processedArgs);
            if (childMonitor.ShouldLaunchMonitoredChild)
            {
                exitCode = childMonitor.RunMonitoredChild();
                return true;
            }
            exitCode = 0;
            return false;
        }

    }
}
