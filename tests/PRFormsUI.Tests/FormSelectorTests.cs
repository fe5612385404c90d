/*
 * Drives the payroll tax form selector through the host's private launch entry point. A local
 * subscription server answers in place of the billing web service, and a temporary company folder
 * holds the payroll settings. Each test either launches a named form directly or works the dialog
 * from an idle handler, then reads what the launcher last received. Tests run one at a time
 * because they share that last-launched value, the settings Default and the Idle event.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PAWSubscriptionServer;
using PRForms;
using PRFormsExporter;
using PRFormsUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRFormsUI.Tests
{
    public class FormSelectorTests : IDisposable
    {
        /// <summary>
        /// These are the payroll settings of a company registered for e-file, written as Name=Value
        /// lines; the e-file theory swaps in shorter variants.
        /// </summary>
        private const string Registered = "EIN=12-3456789\nRegisteredForEFile=true\nNumEINs=1\nTaxPackage=3\nCustID=C100\nEFileSubscriptionEndDate=1/31/2024";
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private SubscriptionServer m_Server;

        public void Dispose()
        {
            // The server is disposed with a null check because the missing-forms-list test starts
            // no server.
            m_Server?.Dispose();
            Directory.Delete(m_Dir, true);
        }

        // a test-only billing server: answers the given status, and the given update code or a fault
        private class AnsweringServer : SubscriptionServer
        {
            private readonly string m_Status;
            private readonly int? m_Code;

            public AnsweringServer(int port, string status, int? code) : base(port)
            {
                m_Status = status;
                m_Code = code;
            }

            protected override string GetServerStatus(XmlElement call) => m_Status;

            /// <summary>
            /// A null code makes the update call throw instead of answering.
            /// </summary>
            protected override int UpdatePAWSubscription(XmlElement call) => m_Code ?? throw new InvalidOperationException("Database error");
        }

        // starts a server on a free port and points the non-production service setting at it
        private void Serve(Func<int, SubscriptionServer> start)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system pick a free port, which the listener gives up so that the
            // server can bind it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Server = start(port);
            // This changes the entry on the shared Default settings instance in memory, so the
            // value outlives the test and is set again by each test that starts a server.
            PRFormsExporter.Properties.Settings.Default["PRFormsExporter_PAWSubscriptionService"] = "http://127.0.0.1:" + port + "/Subscription/PAWSubscription.php";
        }

        // the host's data for a company whose payroll settings are given as Name=Value lines
        private SigRdyFormData Company(string payroll)
        {
            string company = Path.Combine(m_Dir, "company");
            Directory.CreateDirectory(company);
            File.WriteAllText(Path.Combine(company, "payroll.txt"), payroll);
            // Registration runs one year past the real today, so the company counts as registered
            // on any run day. The fixed today and the fiscal-year values are what the period and
            // named-form assertions are computed from.
            return new SigRdyFormData
            {
                AUFCompanyPath = Path.Combine(m_Dir, "auf"),
                PAWCompanyPath = company,
                CommonFilesPath = AppDomain.CurrentDomain.BaseDirectory,
                RegisteredThroughDate = DateTime.Today.AddYears(1).ToString("M/d/yyyy", CultureInfo.InvariantCulture),
                PAWTodaysDate = "5/15/2024",
                PAWBeginPayrollYrDate = "2023",
                PAWEndPayrollYrDate = "2024",
                PAWBeginFirstFiscalYrDate = "1/1/2023",
                PAWEndSecondFiscalYrDate = "12/31/2024",
                DefaultPRState = "CA",
                bHasCurrentPlan = true,
            };
        }

        // calls the host's entry point; drive works the dialog once it is shown
        private static int Launch(SigRdyFormData data, Action<Form> drive = null)
        {
            // The value is cleared first, so a null value afterwards shows that nothing was
            // launched.
            LaunchPad_Aatrix.LastLaunched = null;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            EventHandler idle = null;
            // The selector is modal, so the test can only reach it from the Idle event of the
            // message loop the selector runs. The handler unhooks itself at the first visible form
            // with this title, so drive runs once.
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Payroll Tax Form Selector");
                if (form != null)
                {
                    Application.Idle -= idle;
                    drive(form);
                }
            };
            if (drive != null)
            {
                Application.Idle += idle;
            }
            try
            {
                // The entry point is private to the host assembly, so it is found by name and
                // invoked by reflection.
                MethodInfo entry = typeof(SigRdyFormData).Assembly.GetType("PRFormsUI.libInterfaceDllCS").GetMethod("DllCallForCSharpLaunchAatrix", BindingFlags.Static | BindingFlags.NonPublic);
                return (int)entry.Invoke(null, new object[] { data });
            }
            finally
            {
                // The handler is removed again in finally, so a dialog that never showed does not
                // leave it attached for the next test.
                Application.Idle -= idle;
            }
        }

        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        private static string[] Items(ListBox list) => list.Items.Cast<object>().Select(i => i.ToString()).ToArray();

        private static void SelectForm(Form form, string displayName)
        {
            ListBox list = Find<ListBox>(form, "listBoxReportList");
            list.SelectedIndex = Array.IndexOf(Items(list), displayName);
        }

        [Fact]
        public void DialogHandsChosenFormPeriodAndEmployeesToLauncher()
        {
            Serve(port => new SubscriptionServer(port));
            string[] federal = null, state = null;
            int result = Launch(Company(Registered), form =>
            {
                federal = Items(Find<ListBox>(form, "listBoxReportList"));
                Find<RadioButton>(form, "radioButtonNewState").Checked = true;
                state = Items(Find<ListBox>(form, "listBoxReportList"));
                Find<RadioButton>(form, "radioButtonNewFederal").Checked = true;
                SelectForm(form, "W-2 Wage Statements");
                Find<ComboBox>(form, "comboBoxYear").SelectedItem = "2023";
                Find<ComboBox>(form, "comboBoxSelectionType").SelectedItem = "Range";
                Find<TextBox>(form, "employeeSDEFrom").Text = "E01";
                Find<TextBox>(form, "employeeSDETo").Text = "E09";
                Find<Button>(form, "buttonOK").PerformClick();
            });

            Assert.Equal(new[] { "941 Quarterly", "W-2 Wage Statements", "1099-NEC", "Tax Liability Report" }, federal);
            Assert.Equal(new[] { "DE 9 Quarterly", "DE 34 New Hire Report" }, state);
            AUF_PR_FilterInfo info = LaunchPad_Aatrix.LastLaunched;
            Assert.Equal(0, result);
            // A W-2 for one year covers that whole calendar year; unReportPeriod 2 is also what
            // the Yearly row of the period theory expects.
            Assert.Equal(new object[] { "FW2", "FE", "W2", "1/1/2023", "12/31/2023", "2023", 0u, 0u, 2u, 1u },
                new object[] { info.strFormName, info.strState, info.strFormType, info.strStartDate, info.strEndDate, info.strYear, info.unFederalOrState, info.unPeriodQuarter, info.unReportPeriod, info.unDataBreakout });
            // Only the low two bits are checked. Mode 1 is the new-form value also seen in the
            // named-form launch, while the existing-report choice gives 2.
            Assert.Equal(1u, info.unMode & 3);
            Assert.False(info.bW2AllEmployees);
            Assert.Equal(2, info.nSelectedEmployeeCount);
            // The employee range is handed over as its two end codes, which gives the selected
            // count of 2.
            Assert.Equal(new object[] { "E01", "E09" }, info.pEmployeeRangeArray.ToArray());
        }

        [Fact]
        public void CancelHandsLauncherNothing()
        {
            Serve(port => new SubscriptionServer(port));
            int result = Launch(Company(Registered), form => Find<Button>(form, "buttonCancel").PerformClick());

            // Cancel still returns 0, so only the null last-launched value tells it apart from a
            // launch.
            Assert.Equal(0, result);
            Assert.Null(LaunchPad_Aatrix.LastLaunched);
        }

        [Fact]
        public void MissingFormsListClosesDialogWithCancel()
        {
            SigRdyFormData data = Company(Registered);
            // With the common files folder pointed at the empty temp folder, the selector has no
            // forms list, and the dialog is expected never to show.
            data.CommonFilesPath = m_Dir;
            bool shown = false;
            int result = Launch(data, form =>
            {
                shown = true;
                form.Close();
            });

            Assert.False(shown);
            Assert.Equal(0, result);
            Assert.Null(LaunchPad_Aatrix.LastLaunched);
        }

        [Fact]
        public void RegisteredCompanyWithUnpaidSubscriptionGetsNoEFile()
        {
            Serve(port => new SubscriptionServer(port));
            Launch(Company(Registered), form =>
            {
                Find<RadioButton>(form, "radioButtonExistingReport").Checked = true;
                Find<Button>(form, "buttonOK").PerformClick();
            });

            AUF_PR_FilterInfo info = LaunchPad_Aatrix.LastLaunched;
            // The flag 64 is the one the e-file theory expects for an update code of 0, while 32
            // marks a paid subscription there.
            Assert.Equal(2u | 64u, info.unMode);
            Assert.True(info.bClientConnectedToWebService);
        }

        [Fact]
        public void NamedFormIsLaunchedWithoutDialog()
        {
            Serve(port => new SubscriptionServer(port));
            SigRdyFormData data = Company(Registered);
            data.FormName = "F941";

            Assert.Equal(0, Launch(data));
            AUF_PR_FilterInfo info = LaunchPad_Aatrix.LastLaunched;
            // The named form spans from the host's first fiscal year start to its second fiscal
            // year end. The EIN count, the tax package and the expiry come from the payroll
            // settings.
            Assert.Equal(new object[] { "F941", 1u | 64u, "1/1/2023", "12/31/2024", 1, 3, "1/31/2024" },
                new object[] { info.strFormName, info.unMode, info.strStartDate, info.strEndDate, info.nNumOfEINs, info.nTaxPackage, info.strPackageExpirationDate });
        }

        /// <summary>
        /// Combo indexes count from 0 and come back one higher in unPeriodQuarter, so no selection
        /// (-1) gives 0. Quarterly index 1 is the second quarter and index 3 the fourth, monthly
        /// index 1 is the second month ending on its leap day, and Daily uses the host's today.
        /// unReportPeriod is 3, 4, 2 and 5 for quarterly, monthly, yearly and daily.
        /// </summary>
        [Theory]
        [InlineData("941 Quarterly", "Quarterly", 1, "2024", "4/1/2024", "6/30/2024", 3u)]
        [InlineData("941 Quarterly", "Quarterly", 3, "2023", "10/1/2023", "12/31/2023", 3u)]
        [InlineData("Tax Liability Report", "Monthly", 1, "2024", "2/1/2024", "2/29/2024", 4u)]
        [InlineData("Tax Liability Report", "Yearly", -1, "2023", "1/1/2023", "12/31/2023", 2u)]
        [InlineData("Tax Liability Report", "Daily", -1, "2024", "5/15/2024", "5/15/2024", 5u)]
        public void PeriodChoiceFillsDates(string formName, string frequency, int period, string year, string start, string end, uint reportPeriod)
        {
            Serve(port => new SubscriptionServer(port));
            Launch(Company(Registered), form =>
            {
                SelectForm(form, formName);
                Find<ComboBox>(form, "ComboBoxFrequency").SelectedItem = frequency;
                Find<ComboBox>(form, "comboBoxPeriod").SelectedIndex = period;
                Find<ComboBox>(form, "comboBoxYear").SelectedItem = year;
                Find<Button>(form, "buttonOK").PerformClick();
            });

            AUF_PR_FilterInfo info = LaunchPad_Aatrix.LastLaunched;
            Assert.Equal(new object[] { start, end, year, (uint)(period + 1), reportPeriod },
                new object[] { info.strStartDate, info.strEndDate, info.strYear, info.unPeriodQuarter, info.unReportPeriod });
        }

        /// <summary>
        /// An unregistered company gets an empty registered-through value. The TX default still
        /// shows the same state list as the CA default does elsewhere. With neither registration
        /// nor a plan, the list holds only a prompt.
        /// </summary>
        [Theory]
        [InlineData(true, true, "TX", null, "DE 9 Quarterly|DE 34 New Hire Report")]
        [InlineData(true, true, "CA", "NY", "NYS-45")]
        [InlineData(false, true, "CA", null, "1099-NEC")]
        [InlineData(false, false, "CA", null, "Click OK to see the list of forms")]
        public void ReportListFollowsChoice(bool registered, bool hasPlan, string defaultState, string state, string reports)
        {
            Serve(port => new SubscriptionServer(port));
            SigRdyFormData data = Company(Registered);
            data.RegisteredThroughDate = registered ? data.RegisteredThroughDate : "";
            data.bHasCurrentPlan = hasPlan;
            data.DefaultPRState = defaultState;
            string shown = null;
            Launch(data, form =>
            {
                Find<RadioButton>(form, "radioButtonNewState").Checked = registered;
                if (state != null)
                {
                    Find<ComboBox>(form, "comboBoxStateList").SelectedItem = state;
                }
                shown = string.Join("|", Items(Find<ListBox>(form, "listBoxReportList")));
                Find<Button>(form, "buttonCancel").PerformClick();
            });

            Assert.Equal(reports, shown);
        }

        /// <summary>
        /// Only an update code of 0 gives 64, and a code of 7 gives neither flag. The codes 1, -1
        /// and -2, a failed update, another status and a lower-case status all give 32. E-file off,
        /// no EINs, tax package 25 or no EIN line gives plain 1, whatever the server answers.
        /// </summary>
        [Theory]
        [InlineData("Service Available", 1, Registered, 1u | 32u)]
        [InlineData("service available", -1, Registered, 1u | 32u)]
        [InlineData("Service Available", 0, Registered, 1u | 64u)]
        [InlineData("Service Available", -2, Registered, 1u | 32u)]
        [InlineData("Service Available", 7, Registered, 1u)]
        [InlineData("Down for maintenance", 1, Registered, 1u | 32u)]
        [InlineData("Service Available", null, Registered, 1u | 32u)]
        [InlineData("Service Available", 1, "EIN=12-3456789\nRegisteredForEFile=false\nNumEINs=1", 1u)]
        [InlineData("Service Available", 1, "EIN=12-3456789\nRegisteredForEFile=true\nNumEINs=0", 1u)]
        [InlineData("Service Available", 1, "EIN=12-3456789\nRegisteredForEFile=true\nNumEINs=1\nTaxPackage=25", 1u)]
        [InlineData("Service Available", 1, "RegisteredForEFile=true\nNumEINs=1\nTaxPackage=3", 1u)]
        public void EFileStateFollowsRegistrationAndServiceAnswer(string status, int? code, string payroll, uint mode)
        {
            Serve(port => new AnsweringServer(port, status, code));
            SigRdyFormData data = Company(payroll);
            data.FormName = "F941";

            Launch(data);
            Assert.Equal(mode, LaunchPad_Aatrix.LastLaunched.unMode);
        }

        /// <summary>
        /// Registration that ended yesterday blocks the launch unless a grace date lies ahead, and
        /// both dates in the past block it. A trial version is blocked even with registration a
        /// month ahead. The return is 0 in every case, so only the last-launched value shows the
        /// outcome.
        /// </summary>
        [Theory]
        [InlineData(-1, null, false, false)]
        [InlineData(-1, 10, false, true)]
        [InlineData(-20, -10, false, false)]
        [InlineData(30, null, true, false)]
        public void NamedFormNeedsCurrentTaxRegistration(int registeredDays, int? graceDays, bool trial, bool launched)
        {
            Serve(port => new SubscriptionServer(port));
            SigRdyFormData data = Company(Registered);
            data.FormName = "F941";
            // Today comes from the real clock here, unlike the fixed value in Company, so the day
            // offsets are measured against the same day.
            data.PAWTodaysDate = DateTime.Today.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            data.RegisteredThroughDate = DateTime.Today.AddDays(registeredDays).ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            // A missing grace date is passed as an empty string.
            data.RegisteredThroughGraceDate = graceDays == null ? "" : DateTime.Today.AddDays(graceDays.Value).ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            data.TrialVersion = trial;

            Assert.Equal(0, Launch(data));
            Assert.Equal(launched, LaunchPad_Aatrix.LastLaunched != null);
        }
    }
}
