/*
 * Runs the client program end to end against a fresh SQLite database in a temp folder of its own.
 * It runs either in this process, by reflecting on Program.MainWorker with Console.Out captured,
 * or as a separate process under the mono runtime. Tests check the exit code, the text or JSON the
 * program writes to standard output, and rows in the Log table, counted by CountLog. The other
 * test classes also use CountLog. Dispose clears the static World state that the test adapters
 * share, so each test starts with empty adapter lists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Client;
using Sage.Data.Exchange.Model;
using Xunit;

namespace Sage.Data.Exchange.Tests
{
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a folder named by a new GUID, so tests do not share a database
        /// file. The folder is created when the instance is built, and Dispose does not delete it.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// Passed to the program as /path and read back by CountLog.
        /// </summary>
        private string Db => Path.Combine(_dir, "engine.db");

        /// <summary>
        /// xUnit builds and disposes one instance per test, but World is static and outlives
        /// instances, so it is reset here.
        /// </summary>
        public void Dispose() => World.Clear();

        /// <summary>
        /// Counts Log rows matching a SQL condition. The condition is spliced into the statement
        /// text, and values go to CreateCommand with it. Every caller in these tests writes
        /// literals into the condition and passes no values.
        /// </summary>
        internal static long CountLog(string db, string where, params object[] values)
        {
            using (var connection = SQLiteStorage.GetNewInstance(db).OpenConnection())
            using (var command = SQLiteStorage.CreateCommand(connection, "SELECT COUNT(*) FROM Log WHERE " + where, values))
            {
                // The cast expects the scalar to be a boxed long; any other type throws
                // InvalidCastException.
                return (long)command.ExecuteScalar();
            }
        }

        private int Run(out string output, params string[] args)
        {
            // GetMethod without binding flags finds only public members, and Invoke with a null
            // target needs a static method, so MainWorker must be public static and take a string
            // array.
            MethodInfo mainWorker = typeof(EngineCommandLineArgs).Assembly.GetType("Sage.Data.Exchange.Client.Program").GetMethod("MainWorker");
            TextWriter console = Console.Out;
            var writer = new StringWriter();
            // Console.Out is process-wide, so anything printed while it is swapped lands in this
            // writer; the assembly turns test parallelization off.
            Console.SetOut(writer);
            try
            {
                return (int)mainWorker.Invoke(null, new object[] { args });
            }
            finally
            {
                // Runs even when MainWorker throws (Invoke wraps that in
                // TargetInvocationException), so the real console is restored and output still
                // holds what was printed.
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        /// <summary>
        /// Arguments go to mono as one string after the quoted executable path, so a caller must
        /// quote any value holding spaces itself.
        /// </summary>
        private static int RunUnderMono(out string output, string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sage.Data.Exchange.Client.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                // Standard error is read to its end and discarded; only standard output is
                // returned.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Theory]
        [InlineData("Nope", "Sync", "Engine type 'Nope' was not found.")]
        [InlineData("DataSync", "Nope", "Operation 'Nope' was not found.")]
        public void UnknownEngineTypeOrOperationGivesErrorJsonUnderMono(string engineType, string operation, string message)
        {
            // Out of process, an unknown engine type or operation is expected to give exit code 1
            // and a JSON object whose Message property carries the error text.
            Assert.Equal(1, RunUnderMono(out string output, $"{engineType} {operation} \"/path:{Db}\" /suppressShadowCopy:true"));
            Assert.Equal(message, (string)JObject.Parse(output.Trim())["Message"]);
        }

        [Fact]
        public void ListenerChildGetsPayloadWithQuotesAndSpaceUnchanged()
        {
            // The /listener switch gives an interval and a wait (50 and 20000), as the
            // switch-parsing test shows. The payload has quotes, backslashes and a space, and this
            // run's own output is not checked.
            Assert.Equal(0, RunUnderMono(out _, $@"DataSync SetConfig /conn:Test.Adapter ""/path:{Db}"" ""/payload:{{\""TenantName\"":\""C:\\\\dir\\\\child two\""}}"" /listener:50,20000"));

            // GetConfig runs in process and must print back exactly the JSON that SetConfig
            // stored, with no trailing newline, because the output is compared untrimmed.
            Run(out string output, "DataSync", "GetConfig", "/conn:Test.Adapter", "/path:" + Db);
            Assert.Equal(@"{""TenantName"":""C:\\dir\\child two""}", output);
        }

        [Theory]
        [InlineData("/logs:console", 1)]
        [InlineData("/logs:console,nodb", 0)]
        public void RunWritesItsLogEntryUnlessNodb(string logs, long rows)
        {
            // Both cases run the same SetConfig; only /logs changes. Adding nodb is expected to
            // leave no database log row, hence 0 instead of 1.
            Assert.Equal(0, Run(out string output, "DataSync", "SetConfig", "/conn:Test.Adapter", "/payload:{\"a\":1}", "/path:" + Db, logs));

            Assert.Equal("Ok: Complete.", output.Trim());
            Assert.Equal(rows, CountLog(Db, "Operation = 'SetConfig' AND Severity = 'Information' AND Message = 'Completed.' AND ConnectivityAdapter = 'Test.Adapter'"));
        }

        [Fact]
        public void FailedRunLogsCriticalEntryAndGivesErrorJson()
        {
            // "[" is not a JSON object, so SetConfig fails. The program must exit with 1, print
            // error JSON naming ApplicationCodeException, and log one Critical row whose message
            // starts with "Failed: ".
            Assert.Equal(1, Run(out string output, "DataSync", "SetConfig", "/conn:Test.Adapter", "/payload:[", "/path:" + Db));

            Assert.Equal("Sage.Data.Exchange.Model.ApplicationCodeException", (string)JObject.Parse(output.Trim())["ExceptionType"]);
            Assert.Equal(1, CountLog(Db, "Operation = 'SetConfig' AND Severity = 'Critical' AND Message LIKE 'Failed: %'"));
        }

        [Fact]
        public void ObjectStoreKeepsValueFromOneRunToTheNext()
        {
            // Stores the config; this run's exit code and output are not checked.
            Run(out _, "DataSync", "SetConfig", "/conn:Test.Adapter", "/payload:{\"tenant\":\"t1\"}", "/path:" + Db);

            // The lowercase operation name still resolves. Unlike SetConfig, no Log row is
            // expected for it.
            Assert.Equal(0, Run(out string output, "DataSync", "getconfig", "/conn:Test.Adapter", "/path:" + Db));
            Assert.Equal("{\"tenant\":\"t1\"}", output);
            Assert.Equal(0, CountLog(Db, "Operation = 'getconfig'"));
        }
    }
}
