// The accounting program's folder (this test folder, holding the backup utility) read from its INI file, the
// stand-in Graph server (the Office 365 tests' fixture), and a stand-in company set up for backup.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik;
using Sage.OverDrive.Office365;
using Sage.OverDrive.Office365.Tests;
using Sage.Zenvato.API;
using Xunit;
using AppAdapter = Sage.Data.Exchange.SyveVik.AppAdapter;
using BackupAppService = Sage.Data.Exchange.BackupAppService;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Backup.Tests
{
    public sealed class BackupFixture : IDisposable
    {
        public BackupFixture()
        {
            // the path the resolver builds: under Mono one file named "Sage\Zenvato\Zenvato330.ini" in /usr/share
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sage\Zenvato\Zenvato330.ini");
            string saved = File.Exists(ini) ? File.ReadAllText(ini) : null;
            try
            {
                File.WriteAllText(ini, "[INSTALL]\nPROGRAMPATH=" + AppDomain.CurrentDomain.BaseDirectory + "\n");
                // read (and kept) now, as the backup reads it
                typeof(Sage.Zenvato.API.Resolver.AssemblyInitializer).Assembly.GetType("Sage.Zenvato.API.Resolver.ZenvatoConfiguration").GetProperty("ProgramPath").GetValue(null);
            }
            finally
            {
                File.Delete(ini);
                if (saved != null)
                {
                    File.WriteAllText(ini, saved);
                }
            }
        }

        public GraphServerFixture Server { get; } = new GraphServerFixture();

        public JToken Json(string path)
        {
            return Server.Json("GET", path).Result ?? throw new InvalidOperationException(path);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// A company folder of the accounting SDK stand-in and the engine's storage, in a temp folder, with its data
    /// source set to back up; the backup service is taken as the client takes it
    /// </summary>
    public sealed class TestCompany : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly DataExchangeCoreEngine Core;
        public readonly BackupAppService Service;
        public readonly string Folder, Db, Id;

        public TestCompany(string name, string folder, Action<DataSource> set = null)
        {
            ZenvatoSession.DataPath = Root;
            Folder = Path.Combine(Root, folder);
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "company.json"), new JObject { ["Guid"] = Guid.NewGuid(), ["CompanyName"] = name, ["DatabaseName"] = "db", ["ServerName"] = "local" }.ToString());
            Db = Path.Combine(Root, "engine.db");
            Core = new DataExchangeCoreEngine(new DataExchangeRealServiceProvider(SQLiteStorage.GetNewInstance(Db)));
            Service = (BackupAppService)Core.GetInitialisedAppService(typeof(BackupAppService), "SyveVik");
            var adapter = (AppAdapter)Service.AppAdapter;
            Config config = adapter.GetConfig();
            DataSource source = config.DataSources.Single();
            source.UseBackup = true;
            source.UserName = "sam";
            source.Password = "pw";
            set?.Invoke(source);
            adapter.SaveConfig(config, true);
            Id = source.Identifier;
        }

        public IDataset Dataset => Service.GetDatasets().Single();

        /// <summary>
        /// Signs the Office 365 adapter in with the token cache the README describes
        /// </summary>
        public void SignIn(string refreshToken)
        {
            var store = Core.GetService<IObjectStore>();
            var config = OfficeConfigHelper.LoadConfig(store);
            config.TokenCache = JsonConvert.SerializeObject(new { refreshToken });
            OfficeConfigHelper.SaveConfig(store, config);
        }

        /// <summary>
        /// Runs the client on this company's storage: its exit code and standard output
        /// </summary>
        public (int, string) Client(params string[] args)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            var listeners = Trace.Listeners.Cast<TraceListener>().ToList();
            Console.SetOut(output);
            try
            {
                object exit = typeof(Sage.Data.Exchange.Client.EngineCommandLineArgs).Assembly.GetType("Sage.Data.Exchange.Client.Program")
                    .GetMethod("MainWorker").Invoke(null, new object[] { args.Concat(new[] { "/path:" + Db }).ToArray() });
                return ((int)exit, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
                // the run's log listener writes to this company's storage
                Trace.Listeners.Cast<TraceListener>().Except(listeners).ToList().ForEach(Trace.Listeners.Remove);
            }
        }

        /// <summary>
        /// The log table's messages with the application code
        /// </summary>
        public List<string> Log(string applicationCode)
        {
            var messages = new List<string>();
            using (var connection = new SqliteConnection("Data Source=" + Db))
            using (var command = new SqliteCommand("SELECT Message FROM Log WHERE ApplicationCode = $code", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("$code", applicationCode);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        messages.Add(reader.GetString(0));
                    }
                }
            }
            return messages;
        }

        public void Dispose()
        {
            Core.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
