/*
 * Checks the backup path end to end: the backup app service, reached through the client program or
 * called directly, zips the company folder, uploads the archive to the company's Graph group
 * drive, sends mail and writes log rows, and reports failures by status name. Each test builds its
 * own TestCompany in a temporary folder, changes the data source through the constructor's
 * callback before the config is saved, and disposes it at the end. The class-level BackupFixture
 * shares one Graph server and the program path read from the INI file. Tests run one at a time
 * because the assembly turns off parallel runs, and TestCompany sets a static data path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RenriBex;
using Sage.Data.Exchange.Client;
using Sage.Data.Exchange.Model;
using Xunit;

namespace Sage.Backup.Tests
{
    public class BackupTests : IClassFixture<BackupFixture>
    {
        /// <summary>
        /// One fixture instance is shared by every test in this class, so the Graph server's
        /// groups, files and mails build up across tests; assertions pick out their own company by
        /// identifier or subject.
        /// </summary>
        private readonly BackupFixture _fx;

        public BackupTests(BackupFixture fx)
        {
            _fx = fx;
        }

        [Fact]
        public async Task Backup_FromTheClient_UploadsTheArchiveToTheGroupDrive_MailsAndLogs()
        {
            // The callback runs after the defaults (backup on, user and password) are set and
            // before SaveConfig, so these settings are what the backup reads.
            using (var co = new TestCompany("Bolt & Co", "BOLT", s =>
            {
                s.LogoutPriorToBackup = true;
                s.ToNotificationAddresses = new List<string> { "owner@example.com" };
                s.CcNotificationAddresses = new List<string> { "accountant@example.com" };
            }))
            {
                // Stores the server's refresh token in the Office 365 token cache, so the upload
                // can get an access token from the fixture's server.
                co.SignIn(_fx.Server.RefreshToken);
                // Client appends /path: to the engine database; the arguments name engine type,
                // operation, app and dataset. Passing output as the assertion message shows the
                // client's output when the exit code is not zero.
                var (exit, output) = co.Client("Backup", "Backup", "/app:SyveVik", "/dataset:" + co.Id);
                Assert.True(exit == 0, output);

                // The group is looked up by the data source identifier; Single also asserts that
                // exactly one group was created for it.
                string group = (string)_fx.Json($"/v1.0/groups?$filter=sageGlobalIdentifier eq '{co.Id}'")["value"].Single()["id"];
                string name = (string)_fx.Json($"/v1.0/groups/{group}/drive/root:/Backup:/children")["value"].Single()["name"];
                // The archive is named after the company folder, a space and a four-digit-year
                // date, with the .ptb extension.
                Assert.Matches(@"^BOLT \d{4}-\d\d-\d\d\.ptb$", name);
                using (var zip = new ZipArchive(new MemoryStream(await _fx.Server.GetFile(group, "Backup/" + name))))
                {
                    // company.json is the file TestCompany wrote into the folder, so finding it
                    // shows the company folder is what was archived.
                    Assert.Contains(zip.Entries, e => e.FullName == "company.json");
                }
                // The server keeps every sent mail at this endpoint; the one whose subject names
                // the company is the backup notice.
                JToken mail = _fx.Json("/_stub/mail").Single(m => ((string)m["subject"]).Contains("Bolt & Co"));
                Assert.Equal("owner@example.com", (string)mail["toRecipients"].Single()["emailAddress"]["address"]);
                Assert.Equal("accountant@example.com", (string)mail["ccRecipients"].Single()["emailAddress"]["address"]);
                List<string> log = co.Log("BackupUpload");
                Assert.Contains(log, m => m.StartsWith("Backed up 'Bolt & Co'"));
                // This message appears only because LogoutPriorToBackup was set to true for this
                // company.
                Assert.Contains(log, m => m.Contains("they were logged out of the company"));
            }
        }

        [Fact]
        public void Backup_WhoseUtilityFails_ReportsTheStatusAndExitsWith1()
        {
            using (var co = new TestCompany("Cole", "COLE"))
            {
                // With the company folder gone, the utility fails. The client then exits with 1,
                // and its last output line is a JSON object whose Message holds the status name.
                Directory.Delete(co.Folder, true);
                var (exit, output) = co.Client("Backup", "Backup", "/app:SyveVik", "/dataset:" + co.Id);
                Assert.Equal(1, exit);
                Assert.Equal("The backup failed with status STATUS_ERR_DATABASEPATH_NOT_ON_SERVER.", (string)JObject.Parse(output.Trim().Split('\n').Last())["Message"]);
            }
        }

        [Fact]
        public void ScheduledBackups_AreTheDatasetsBackupTasks()
        {
            // Two schedules: Mondays at 22:00, and one with no days at 03:00.
            var schedules = new[] { new PlatformTaskSchedule { Days = new[] { DayOfWeek.Monday }, TimeOfDay = TimeSpan.FromHours(22) }, new PlatformTaskSchedule { TimeOfDay = TimeSpan.FromHours(3) } };
            using (var co = new TestCompany("Dale", "DALE", s => s.ScheduledBackups = schedules))
            {
                var tasks = co.Service.GetPersistentScheduledTasks().ToList();
                // Tasks come back in the order of the schedules, one task for each.
                Assert.Equal(new[] { 22.0, 3.0 }, tasks.Select(t => t.Schedule.TimeOfDay.TotalHours));
                Assert.Equal(DayOfWeek.Monday, tasks[0].Schedule.Days.Single());
                Assert.Equal(2, tasks.Select(t => t.Id).Distinct().Count());
                // The second task's arguments parse back into the same engine type, operation, app
                // and dataset the client test passes, with job type Backup.
                var args = new EngineCommandLineArgs(tasks[1].Arguments);
                Assert.Equal(("Backup", "Backup", "SyveVik", co.Id, "Backup"), (args.EngineType, args.Operation, args.AppAdapter, args.Dataset, args.JobType));
            }
        }

        /// <summary>
        /// The company name "Bolt &amp; Co" and folder "Bolt&amp;Co" both hold an ampersand. With
        /// the company name in use the file starts "Bolt - Co"; otherwise the folder name gives
        /// "Bolt-Co".
        /// </summary>
        [Theory]
        [InlineData(true, @"^Bolt - Co \d{4}-\d\d-\d\d\.ptb$")]
        [InlineData(false, @"^Bolt-Co \d{4}-\d\d-\d\d\.ptb$")]
        public void TheUtilityGetsTheDatasetsSettings_AndItsFilesAreRenamedUrlSafe(bool useCompanyName, string file)
        {
            using (var co = new TestCompany("Bolt & Co", "Bolt&Co", s =>
            {
                s.UseCompanyNameInBackup = useCompanyName;
                // The other two switches follow the same flag, so the two cases check opposite
                // values of each setting.
                s.BackupAttachments = useCompanyName;
                s.BackupArchiveCompanies = !useCompanyName;
            }))
            {
                // Calls the backup processor directly, without the client, so the files it
                // produced can be inspected.
                IBackup backup = co.Service.GetBackupProcessor().CreateBackup(co.Dataset);
                Assert.True(backup.Run(null, out _));
                string produced = backup.Files.Single();
                Assert.Matches(file, Path.GetFileName(produced));

                string folder = Path.GetDirectoryName(produced);
                // The utility's settings file (.ptc) sits in the same folder as the archive;
                // BackupConfig reads it back.
                var config = new BackupConfig(Directory.GetFiles(folder, "*.ptc").Single());
                // CompanyGuid is the identifier's text before its first dot. Both paths end in a
                // backslash, and user and password are the values TestCompany set.
                Assert.Equal(("Bolt - Co", co.Id.Split('.')[0], co.Folder + "\\", folder + "\\", "sam", "pw"),
                    (config.CompanyName, config.CompanyGuid, config.CompanyPath, config.BackupPath, config.UserId, config.Password));
                // LogoutBeforeBackup is false because this test never sets LogoutPriorToBackup; an
                // existing backup is overwritten.
                Assert.Equal((useCompanyName, useCompanyName, !useCompanyName, false, BackupExistModeEnum.Overwrite),
                    (config.IncludeCompanyName, config.IncludeAttachments, config.IncludeArchives, config.LogoutBeforeBackup, config.BackupExistMode));
            }
        }

        [Fact]
        public void AFailedArchive_FailsTheBackupWithTheStatusName()
        {
            using (var co = new TestCompany("Eyre", "EYRE"))
            {
                // A symbolic link to a missing target makes zipping fail. It is made with the ln
                // command, so this test needs a Unix-like host.
                Process.Start("ln", $"-s missing \"{Path.Combine(co.Folder, "gone.json")}\"").WaitForExit();
                IBackup backup = co.Service.GetBackupProcessor().CreateBackup(co.Dataset);
                // Run throws the status as an ApplicationException instead of returning false, and
                // lists no files.
                var e = Assert.Throws<ApplicationException>(() => backup.Run(null, out _));
                Assert.Equal("The backup failed with status STATUS_ERR_ZIP_UNKNOWN.", e.Message);
                Assert.Empty(backup.Files);
            }
        }
    }
}
