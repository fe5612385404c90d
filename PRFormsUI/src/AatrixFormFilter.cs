/*
 * Implements a modal Windows Forms dialog where the user picks a payroll tax form (a new federal
 * or state form, or an existing saved one) and a filing period. LoadFormRecords reads a
 * tab-separated form list into nested form records, and UpdateReportList copies the federal,
 * 1099-only or single-state subset into the list box. The chosen frequency drives
 * AdjustUIOnFormSelection, which shows the matching period controls and then calls SetDates to
 * derive the start and end picker values. License fields decide the marketing text and which radio
 * buttons are usable. DetermineE_FileState asks a subscription web service through a proxy and ORs
 * flag bits into m_unMode. InitializeControls converts m_strPAWTodaysDate and fills the year list
 * from the payroll year strings, so those public fields must be set before it runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using PRFormsExporter;
using PRForms;
using PRFormsUI;
using Sage.Zenvato.UI.Activation;

namespace PRFormsUI
{
	internal partial class AatrixFormFilter : Form, IWin32Window
	{
		/// <summary>
		/// Help context value that buttonHelp_Click passes to the data interface's help call.
		/// </summary>
		private const int HelpLevel = 17541;
		private const int Install_Update_Payroll_Tax_Tables = 114700;
		private const int ERROR_MISSING_REQUIRED_FILE = 21919;
		/// <summary>
		/// Registered window message id that WndProc answers by writing the notification icon's
		/// rectangle into the caller's buffer.
		/// </summary>
		public int Win32GetNotificationIconMessage;
		/// <summary>
		/// Bitmask built from the ms_ flag constants below; DetermineE_FileState ORs ms_EFILE (32)
		/// and ms_EIN_OVER_LIMIT (64) into it.
		/// </summary>
		public uint m_unMode;
		public uint m_unFederalOrState;
		public string m_strFormName;
		public string m_strState;
		public string m_strFormType;
		public string m_strStartDate;
		public string m_strEndDate;
		public string m_strYear;
		public uint m_unPeriodQuarter;
		public uint m_unReportPeriod;
		public uint m_unDataBreakout;
		public string m_strFirstEmployeeID;
		public string m_strLastEmployeeID;
		public int m_nSelectedEmployeeCount;
		public int m_nNumOfEINs;
		public int m_nTaxPackage;
		public string m_strPackageExpirationDate;
		public bool m_bClientConnectedToWebService;
		public string m_AUFCompanyPath;
		public string m_ProgramPath;
		public string m_strPAWCompanyPath;
		public string m_strPAWCompanyDataPath;
		public string m_strPAWCommonFilesPath;
		public string m_strRegisteredThroughDate;
		public string m_strRegisteredThroughGraceDate;
		public string m_strPAWBeginFirstFiscalYrDate;
		public string m_strPAWEndFirstFiscalYrDate;
		public string m_strPAWBeginSecondFiscalYrDate;
		public string m_strPAWEndSecondFiscalYrDate;
		public string m_strPAWBeginPayrollYrDate;
		public string m_strPAWEndPayrollYrDate;
		public string m_strPAWCurrentFiscalPeriodFrom;
		public string m_strPAWCurrentFiscalPeriodTo;
		public string m_strPAWTodaysDate;
		public string m_strDefaultPRState;
		public bool m_bSampleCompany;
		public bool m_bAllEmpSelected;
		public bool m_bEducationalVersion;
		public bool m_bTrialVersion;
		public bool m_bTrailQuantum;
		public string m_bBusinessCareLevel;
		public bool m_bHasCurrentPlan;
		public ArrayList m_EmpRangeList;
		private CPAWPayrollDataInterface m_DataInterface;
		/// <summary>
		/// Records parsed from the form list file by LoadFormRecords, in file order;
		/// UpdateReportList filters them into the list box.
		/// </summary>
		private ArrayList m_AatrixFormArrayList;
		/// <summary>
		/// One-based month (1..12) of the program's today date, used to preselect the Monthly
		/// period entry.
		/// </summary>
		private int m_nPAWCurrentMonth;
		/// <summary>
		/// One-based quarter (1..4) of the program's today date, used to preselect the Quarterly
		/// period entry.
		/// </summary>
		private int m_nPAWCurrentQuarter;
		/// <summary>
		/// Background colour given to the marketing link label in InitializeControls.
		/// </summary>
		private static Color ms_MARKETING_TEXT_BG = Color.FromArgb(254, 254, 225);
		private static int ms_FEDERAL = 0;
		private static int ms_STATE = 1;
		/// <summary>
		/// Mode flags are powers of two so several can be combined in m_unMode with bitwise OR.
		/// </summary>
		private static int ms_NORMAL = 1;
		private static int ms_HISTORY = 2;
		private static int ms_REGISTER = 4;
		private static int ms_DEBUG = 8;
		private static int ms_DEMO = 16;
		private static int ms_EFILE = 32;
		private static int ms_EIN_OVER_LIMIT = 64;
		/// <summary>
		/// Report period codes; AdjustTypeOnFormSelection compares the form record's ReportPeriod
		/// column against the string forms of 2 through 5, and any other value offers every
		/// frequency.
		/// </summary>
		private static int ms_RP_ANY = 1;
		private static int ms_RP_ANNUAL = 2;
		private static int ms_RP_QUARTERLY = 3;
		private static int ms_RP_MONTHLY = 4;
		private static int ms_RP_DAILY = 5;
		/// <summary>
		/// Data breakout codes for the DataBreakout column of a form record.
		/// </summary>
		private static int ms_DB_ANNUAL = 1;
		private static int ms_DB_QUARTERLY = 2;
		private static int ms_DB_MONTHLY = 3;
		private static int ms_DB_DAILY = 4;
		protected PRFormsExporter.IPawSubscriptionProxy m_PawSubscriptionProxy;
		protected string m_VendorLogin;
		private Sage.Zenvato.UI.Controls.AdvisorNotificationIcon advisorNotificationIcon;
		private Sage.Zenvato.UI.Controls.WhatsThisProvider whatsThisProvider1;
		private Sage.Zenvato.UI.Controls.EmployeeSDEControl employeeSDEFrom;
		private Sage.Zenvato.UI.Controls.EmployeeSDEControl employeeSDETo;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelFormDescription;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.Label labelSelectAFormType;
		private System.Windows.Forms.GroupBox groupBoxSelectEmployeesForW2s;
		private System.Windows.Forms.ComboBox comboBoxSelectionType;
		private System.Windows.Forms.ComboBox comboBoxYear;
		private System.Windows.Forms.ComboBox ComboBoxFrequency;
		private System.Windows.Forms.Label labelTo;
		private System.Windows.Forms.Label labelFrom;
		private System.Windows.Forms.Label labelType;
		private System.Windows.Forms.LinkLabel linkLabelMarketingText;
		private System.Windows.Forms.Label labelReportList;
		private System.Windows.Forms.TabControl FilterSelectionTab;
		private System.Windows.Forms.TabPage tabPageFilter;
		private System.Windows.Forms.GroupBox groupBoxFormSelection;
		private System.Windows.Forms.RadioButton radioButtonNewState;
		private System.Windows.Forms.RadioButton radioButtonNewFederal;
		private System.Windows.Forms.GroupBox groupBoxFilingPeriod;
		private System.Windows.Forms.DateTimePicker dateTimePickerEndDate;
		private System.Windows.Forms.DateTimePicker dateTimePickerStartDate;
		private System.Windows.Forms.Label labelEndDate;
		private System.Windows.Forms.Label labelStartDate;
		private System.Windows.Forms.ComboBox comboBoxPeriod;
		private System.Windows.Forms.Label labelYear;
		private System.Windows.Forms.Label labelPeriod;
		private System.Windows.Forms.Label labelFilingType;
		private System.Windows.Forms.RadioButton radioButtonExistingReport;
		private System.Windows.Forms.ComboBox comboBoxStateList;
		private System.Windows.Forms.ListBox listBoxReportList;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonHelp;
		/// <summary>
		/// Returns the current proxy, which stays null until InitializePAWSubscriptionService
		/// creates one.
		/// </summary>
		public PRFormsExporter.IPawSubscriptionProxy get_PAWSubscriptionService
		{
			get { return this.m_PawSubscriptionProxy; }
		}

		/// <summary>
		/// True only when a proxy exists and its server status string equals "Service Available"
		/// ignoring case; any exception from the call yields false instead of propagating.
		/// </summary>
		public bool get_AtrixWebServiceAvailable
		{

			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool flag;
				string str = null;
				flag = false;
				try
				{
					if (this.get_PAWSubscriptionService != null)
					{
						str = this.get_PAWSubscriptionService.getServerStatus(this.VendorLogin);
						if (0 == string.Compare(str, "Service Available", true))
						{
							flag = true;
						}
					}

				}
				catch (Exception)
				{
				}
				return flag;
			}
		}

		public string VendorLogin
		{
			// A null login is replaced on first read by a fixed placeholder, so callers always get
			// a non-null vendor id to send to the service.
			get
			{
				if (this.m_VendorLogin == null)
				{
					this.m_VendorLogin = "No Ledgerline Vendor Id";
				}
				return this.m_VendorLogin;
			}
			set
			{
				this.m_VendorLogin = value;
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParam = base.CreateParams;
				// ORing in the sign bit sets the Win32 WS_POPUP style bit on top of the base
				// window styles.
				createParam.Style = createParam.Style | -2147483648;
				return createParam;
			}
		}

		/// <summary>
		/// For the notification-icon message, LParam points to caller-owned memory that receives
		/// the icon window's rectangle; every message, including that one, still goes on to the
		/// base handler.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == this.Win32GetNotificationIconMessage)
			{
				Sage.SBD.ACS.Framework.Common.Win32.RECT rect = default(Sage.SBD.ACS.Framework.Common.Win32.RECT);
				Sage.SBD.ACS.Framework.Common.Win32.GetWindowRect(this.advisorNotificationIcon.Handle, ref rect);
				Marshal.StructureToPtr<Sage.SBD.ACS.Framework.Common.Win32.RECT>(rect, m.LParam, false);
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// If InitializeComponent throws, the finally block disposes the half-built form before the
		/// exception leaves the constructor.
		/// </summary>
		public AatrixFormFilter()
		{
			bool bInitialized = false;
			try
			{
				this.InitializeComponent();
				bInitialized = true;
			}
			finally
			{
				if (!bInitialized)
				{
					base.Dispose(true);
				}
			}
		}

		private void DisposeComponents()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			base.Close();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool LoadFormRecords()
		{
			string[] strFields;
			AatrixFormFilter.AatrixForm aatrixForm;
			string strFormsFilePath;
			string strLine = null;
			bool bLoaded;
			char[] separators;
			System.IO.StreamReader streamReader = null;
			aatrixForm = null;
			separators = null;
			strFields = null;
			strFormsFilePath = string.Empty;
			strFormsFilePath = string.Concat(strFormsFilePath, this.m_strPAWCommonFilesPath);
			// Adds a separator only when the common files path lacks one, so the folder and file
			// name join exactly once.
			if (strFormsFilePath[strFormsFilePath.Length - 1] != '\\')
			{
				strFormsFilePath = string.Concat(strFormsFilePath, "\\");
			}
			strFormsFilePath = string.Concat(strFormsFilePath, "FormViewer\\");
			strFormsFilePath = string.Concat(strFormsFilePath, "forms.txt");
			// Backslashes are turned into the platform separator so the path also resolves where
			// the separator differs.
			strFormsFilePath = strFormsFilePath.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			try
			{
				if (!System.IO.File.Exists(strFormsFilePath))
				{
					base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
					bLoaded = false;
				}
				else
				{
					streamReader = new System.IO.StreamReader(strFormsFilePath);
					while (true)
					{
						strLine = streamReader.ReadLine();
						if (strLine == null)
						{
							break;
						}
						// With a trailing tab, Split would give an empty last field; the appended
						// space makes that field a single space instead.
						if (strLine.Length > 0 && strLine.EndsWith("\t"))
						{
							strLine = string.Concat(strLine, " ");
						}
						aatrixForm = new AatrixFormFilter.AatrixForm();
						separators = new char[] { '\t' };
						strFields = strLine.Split(separators);
						// Columns map by position: name, display name, state abbreviation, form
						// type, modify date, an unused column, report period, data breakout,
						// description. Missing trailing columns leave those fields null.
						if (strFields.Length > 0)
						{
							aatrixForm.FormName = strFields[0];
						}
						if (strFields.Length > 1)
						{
							aatrixForm.DisplayName = strFields[1];
						}
						if (strFields.Length > 2)
						{
							aatrixForm.StateAbbrev = strFields[2];
						}
						if (strFields.Length > 3)
						{
							aatrixForm.FormType = strFields[3];
						}
						if (strFields.Length > 4)
						{
							aatrixForm.ModifyDate = strFields[4];
						}
						if (strFields.Length > 5)
						{
							aatrixForm.Unused = strFields[5];
						}
						if (strFields.Length > 6)
						{
							aatrixForm.ReportPeriod = strFields[6];
						}
						if (strFields.Length > 7)
						{
							aatrixForm.DataBreakout = strFields[7];
						}
						if (strFields.Length > 8)
						{
							aatrixForm.Description = strFields[8];
						}
						// A line is kept only if it reaches the form type column; for example a
						// blank line splits into one field and is skipped.
						if (strFields.Length > 3)
						{
							this.m_AatrixFormArrayList.Add(aatrixForm);
						}
					}
					streamReader.Close();
					bLoaded = true;
				}
			}
			catch (System.IO.IOException)
			{
				base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				bLoaded = false;
			}
			catch (Exception)
			{
				base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				bLoaded = false;
			}
			return bLoaded;
		}

		/// <summary>
		/// Prepares the dialog's initial state. The today date feeds the year list and the current
		/// month and quarter before any period entry is preselected. The registration check then
		/// picks the starting mode. With no registration and no plan, only Existing Form is usable.
		/// With no registration but a current plan, Federal is limited to federal 1099 forms and
		/// State is disabled. When registered, Federal lists every federal form.
		/// </summary>
		private void InitializeControls()
		{
			this.linkLabelMarketingText.BackColor = AatrixFormFilter.ms_MARKETING_TEXT_BG;
			this.SetMarketingLink();
			this.comboBoxSelectionType.Items.Add("All");
			this.comboBoxSelectionType.Items.Add("Range");
			this.comboBoxSelectionType.Items.Add("Equal to");
			this.LoadStateList();
			this.comboBoxStateList.Enabled = false;
			this.listBoxReportList.Enabled = true;
			this.ComboBoxFrequency.Enabled = true;
			this.comboBoxPeriod.Items.Clear();
			this.comboBoxPeriod.Text = "";
			this.comboBoxPeriod.Enabled = false;
			this.dateTimePickerStartDate.Visible = false;
			this.labelStartDate.Visible = false;
			// The pickers stay hidden until a Daily or Date Range frequency shows them, but they
			// are seeded with the today date so they never hold an unrelated default.
			this.dateTimePickerStartDate.Text = this.m_strPAWTodaysDate;
			this.dateTimePickerEndDate.Visible = false;
			this.labelEndDate.Visible = false;
			this.dateTimePickerEndDate.Text = this.m_strPAWTodaysDate;
			this.comboBoxYear.Enabled = true;
			this.ValidPRReportYears();
			this.PAWCurrentMonth(this.m_strPAWTodaysDate);
			this.PAWCurrentQuarter(this.m_strPAWTodaysDate);
			if (!this.CheckTaxRegistration())
			{
				if (!this.m_bHasCurrentPlan)
				{
					this.radioButtonNewFederal.Enabled = false;
					this.radioButtonNewState.Enabled = false;
					this.radioButtonExistingReport.Checked = true;
					this.buttonOK.Focus();
				}
				else
				{
					this.radioButtonNewFederal.Checked = true;
					this.radioButtonNewState.Enabled = false;
					this.radioButtonExistingReport.Checked = false;
					this.UpdateReportList("1099");
				}
			}
			else
			{
				// Federal is already checked by the designer, so setting it again raises no
				// CheckedChanged event; the list is filled explicitly here.
				this.radioButtonNewFederal.Checked = true;
				this.UpdateReportList("FE");
			}
		}

		/// <summary>
		/// Clears any previous links and text, then writes one of three messages: subscribed, no
		/// plan, or having a plan without a current subscription.
		/// </summary>
		private void SetMarketingLink()
		{
			this.linkLabelMarketingText.Links.Clear();
			this.linkLabelMarketingText.Text = "";
			if (this.IsTaxServiceSubscriptionCurrent())
			{
				this.SetMarketingLinkSubscribed();
			}
			else if (!this.m_bHasCurrentPlan)
			{
				this.SetMarketingLinkNoPlan();
			}
			else
			{
				this.SetMarketingLinkUnsubscribed();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsTaxServiceSubscriptionCurrent()
		{
			bool flag = false;
			int num;
			DateTime dateTime;
			if (this.m_bEducationalVersion || this.m_bTrialVersion || this.m_bTrailQuantum)
			{
				flag = false;
			}
			else if (this.m_bSampleCompany)
			{
				flag = true;
			}
			else if (!string.IsNullOrEmpty(this.m_strRegisteredThroughDate))
			{
				try
				{
					dateTime = Convert.ToDateTime(this.m_strRegisteredThroughDate);
					DateTime dateTime1 = Convert.ToDateTime(this.m_strPAWTodaysDate);
					DateTime now = DateTime.Now;
					DateTime date = now.Date;
					// Both clocks are checked so that moving only one of them cannot extend the
					// registration.
					if (DateTime.Compare(date, dateTime) <= 0 && DateTime.Compare(dateTime1, dateTime) <= 0)
					{
						num = 1;
					}
					else
					{
						num = 0;
					}
					flag = num != 0;
				}
				catch (FormatException)
				{
					System.Diagnostics.Debug.Assert(false, "Format exception converting dates in AatrixFormFilter.cpp");
				}
			}
			return flag;
		}

		private void SetMarketingLinkSubscribed()
		{
			string str = null;
			str = "";
			str = string.Concat(str, "You can create a new tax form or open your saved forms. ");
			str = string.Concat(str, "To create a new form, click Federal or State, ");
			str = string.Concat(str, "select the filing period, and click OK. ");
			str = string.Concat(str, "If creating W-2s, select the appropriate employees.\n\n");
			str = string.Concat(str, "To open saved forms, click Existing Form and click OK.");
			this.linkLabelMarketingText.Text = str;
			this.linkLabelMarketingText.Links.Clear();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool PRFormsCurrent()
		{
			DateTime dateTime;
			bool @do = true;
			bool flag;
			string str;
			System.Text.StringBuilder stringBuilder;
			string str1 = null;
			System.Xml.XmlDocument xmlDocument = null;
			XmlNode xmlNode = null;
			XmlNode xmlNode1 = null;
			str1 = "updates.atx";
			DateTime dateTime1;
			DateTime dateTime4;
			DateTime dateTime5;
			DateTime dateTime6;
			DateTime dateTime7;
			DateTime dateTime8;
			str = null;
			stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append(this.m_strPAWCommonFilesPath);
			stringBuilder.Append("\\FormViewer\\");
			stringBuilder.Append(str1);
			try
			{
				if (!System.IO.File.Exists(stringBuilder.ToString()))
				{
					return false;
				}
				xmlDocument = new System.Xml.XmlDocument();
				// A null resolver stops XmlDocument from fetching external resources referenced by
				// the file.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(stringBuilder.ToString());
				xmlNode1 = xmlDocument.DocumentElement;
				xmlNode = xmlNode1.SelectSingleNode("//Cookie/@LastUpdated");
				// If the attribute is absent, SelectSingleNode returns null, and the
				// NullReferenceException lands in the general catch below.
				str = xmlNode.InnerText;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
			catch (Exception)
			{
				base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				return false;
			}
			if (str == "")
			{
				flag = false;
			}
			else
			{
				dateTime = Convert.ToDateTime(str);
				DateTime now = DateTime.Now;
				dateTime7 = now.Date;
				dateTime8 = default(DateTime);
				if (dateTime.Month <= 3)
				{
					dateTime4 = new DateTime(dateTime.Year, 4, 1);
					dateTime8 = dateTime4;
				}
				else if (dateTime.Month >= 4 && dateTime.Month <= 6)
				{
					dateTime5 = new DateTime(dateTime.Year, 7, 1);
					dateTime8 = dateTime5;
				}
				else if (dateTime.Month < 7 || dateTime.Month > 9)
				{
					dateTime6 = new DateTime(dateTime.Year + 1, 1, 1);
					dateTime8 = dateTime6;
				}
				else
				{
					dateTime1 = new DateTime(dateTime.Year, 10, 1);
					dateTime8 = dateTime1;
				}
				int num1;
				if (dateTime7 < dateTime8 == @do)
				{
					num1 = 1;
				}
				else
				{
					num1 = 0;
				}
				flag = num1 != 0;
			}
			return flag;
		}

		/// <summary>
		/// The filter is "1099" for federal 1099 forms, "FE" for every federal form, or a state
		/// abbreviation that must already be in the state combo; any other value asserts once per
		/// record and leaves the list empty. List items are the records themselves, shown through
		/// their ToString.
		/// </summary>
		private void UpdateReportList(string strReportFilter)
		{
			AatrixFormFilter.AatrixForm aatrixForm = null;
			this.listBoxReportList.Items.Clear();
			for (int i = 0; i < this.m_AatrixFormArrayList.Count; i++)
			{
				aatrixForm = this.m_AatrixFormArrayList[i] as AatrixFormFilter.AatrixForm;
				if (strReportFilter.Equals("1099"))
				{
					if (!aatrixForm.FormType.Equals("1099") || !aatrixForm.StateAbbrev.Equals("FE"))
					{
						continue;
					}
					this.listBoxReportList.Items.Add(aatrixForm);
				}
				else if (strReportFilter.Equals("FE"))
				{
					if (!aatrixForm.StateAbbrev.Equals("FE"))
					{
						continue;
					}
					this.listBoxReportList.Items.Add(aatrixForm);
				}
				else if (!this.comboBoxStateList.Items.Contains(strReportFilter))
				{
					System.Diagnostics.Debug.Assert(false, "Unanticpated value in AatrixFormFilter.h::UpdateReportList()");
				}
				else
				{
					if (!aatrixForm.StateAbbrev.Equals(strReportFilter))
					{
						continue;
					}
					this.listBoxReportList.Items.Add(aatrixForm);
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ValidateFormSelectedOnOK()
		{
			return this.listBoxReportList.SelectedIndex != -1;
		}

		/// <summary>
		/// Refreshes the federal list by registration state, then selects the first entry. OK is
		/// enabled only if something ended up selected; with no registration and no plan the list
		/// is not refreshed.
		/// </summary>
		private void radioButtonNewFederal_CheckedChanged(object sender, EventArgs e)
		{
			this.comboBoxStateList.Enabled = false;
			this.listBoxReportList.Enabled = true;
			this.listBoxReportList.BackColor = Color.White;
			this.ComboBoxFrequency.Enabled = true;
			this.comboBoxYear.Enabled = true;
			if (!this.CheckTaxRegistration())
			{
				if (this.m_bHasCurrentPlan)
				{
					this.UpdateReportList("1099");
				}
			}
			else
			{
				this.UpdateReportList("FE");
			}
			if (this.listBoxReportList.Items.Count > 0)
			{
				this.listBoxReportList.SelectedIndex = 0;
			}
			if (this.listBoxReportList.SelectedIndex != -1)
			{
				this.buttonOK.Enabled = true;
			}
			else
			{
				this.buttonOK.Enabled = false;
			}
		}

		/// <summary>
		/// Runs whenever the frequency changes, including when code sets SelectedIndex or Text, so
		/// period controls and picker dates always follow the frequency.
		/// </summary>
		private void ComboBoxFrequency_SelectedValueChanged(object sender, EventArgs e)
		{
			this.AdjustUIOnFormSelection();
		}

		/// <summary>
		/// Selecting a state index raises comboBoxStateList_SelectedValueChanged, which already
		/// refreshes the list; the explicit refresh below still covers an empty state combo, where
		/// the filter is empty text and asserts.
		/// </summary>
		private void radioButtonNewState_CheckedChanged(object sender, EventArgs e)
		{
			this.comboBoxStateList.Enabled = true;
			this.listBoxReportList.Enabled = true;
			this.listBoxReportList.BackColor = Color.White;
			this.ComboBoxFrequency.Enabled = true;
			this.comboBoxYear.Enabled = true;
			if (this.comboBoxStateList.Items.Count > 0)
			{
				if (!this.comboBoxStateList.Items.Contains(this.m_strDefaultPRState))
				{
					this.comboBoxStateList.SelectedIndex = 0;
				}
				else
				{
					this.comboBoxStateList.SelectedItem = this.m_strDefaultPRState;
				}
			}
			this.UpdateReportList(this.comboBoxStateList.Text);
			if (this.listBoxReportList.Items.Count > 0)
			{
				this.listBoxReportList.SelectedIndex = 0;
			}
			if (this.listBoxReportList.SelectedIndex != -1)
			{
				this.buttonOK.Enabled = true;
			}
			else
			{
				this.buttonOK.Enabled = false;
			}
		}

		/// <summary>
		/// An existing report needs no period or form choice, so every filing control is disabled
		/// and the list holds one placeholder string; OK stays enabled so the user can go on.
		/// </summary>
		private void radioButtonExistingReport_CheckedChanged(object sender, EventArgs e)
		{
			this.comboBoxStateList.Enabled = false;
			this.comboBoxPeriod.Enabled = false;
			this.ComboBoxFrequency.Enabled = false;
			this.comboBoxYear.Enabled = false;
			this.labelStartDate.Visible = false;
			this.labelEndDate.Visible = false;
			this.dateTimePickerStartDate.Visible = false;
			this.dateTimePickerEndDate.Visible = false;
			this.listBoxReportList.Items.Clear();
			this.listBoxReportList.Enabled = false;
			this.listBoxReportList.Items.Add("Click OK to see the list of forms");
			this.buttonOK.Enabled = true;
			this.labelFormDescription.Text = "";
		}

		/// <summary>
		/// Fills the frequency combo from the record's ReportPeriod code: "2" Yearly, "3"
		/// Quarterly, "4" Monthly, "5" Daily, anything else all five choices including Date Range.
		/// Selecting index 0 raises the frequency change handler, which lays out the period
		/// controls.
		/// </summary>
		private void AdjustTypeOnFormSelection(AatrixFormFilter.AatrixForm selectedForm)
		{
			this.ComboBoxFrequency.Items.Clear();
			if (selectedForm.ReportPeriod.Equals("2"))
			{
				this.ComboBoxFrequency.Items.Add("Yearly");
			}
			else if (selectedForm.ReportPeriod.Equals("3"))
			{
				this.ComboBoxFrequency.Items.Add("Quarterly");
			}
			else if (selectedForm.ReportPeriod.Equals("4"))
			{
				this.ComboBoxFrequency.Items.Add("Monthly");
			}
			else if (selectedForm.ReportPeriod.Equals("5"))
			{
				this.ComboBoxFrequency.Items.Add("Daily");
			}
			else
			{
				this.ComboBoxFrequency.Items.Add("Yearly");
				this.ComboBoxFrequency.Items.Add("Quarterly");
				this.ComboBoxFrequency.Items.Add("Monthly");
				this.ComboBoxFrequency.Items.Add("Daily");
				this.ComboBoxFrequency.Items.Add("Date Range");
			}
			if (this.ComboBoxFrequency.Items.Count > 0)
			{
				this.ComboBoxFrequency.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Hides every period control first, then shows only those the current frequency needs.
		/// Yearly shows the year, Quarterly and Monthly add a period list preselected to the
		/// current quarter or month, and Daily and Date Range show the two date pickers. SetDates
		/// then derives the picker values.
		/// </summary>
		private void AdjustUIOnFormSelection()
		{
			string strFrequency = null;
			this.comboBoxYear.Visible = false;
			this.labelYear.Visible = false;
			this.comboBoxPeriod.Visible = false;
			this.labelPeriod.Visible = false;
			this.dateTimePickerStartDate.Visible = false;
			this.labelStartDate.Visible = false;
			this.dateTimePickerEndDate.Visible = false;
			this.labelEndDate.Visible = false;
			strFrequency = this.ComboBoxFrequency.Text;
			if (strFrequency.Equals("Yearly"))
			{
				this.comboBoxPeriod.Items.Clear();
				this.comboBoxPeriod.Text = "";
				this.comboBoxPeriod.Enabled = false;
				this.comboBoxYear.Visible = true;
				this.labelYear.Visible = true;
				this.ValidPRReportYears();
			}
			else if (strFrequency.Equals("Quarterly"))
			{
				this.comboBoxYear.Visible = true;
				this.labelYear.Visible = true;
				this.ValidPRReportYears();
				this.comboBoxPeriod.Visible = true;
				this.labelPeriod.Visible = true;
				this.labelPeriod.Text = "&Quarter:";
				this.comboBoxPeriod.Enabled = true;
				this.comboBoxPeriod.Items.Clear();
				this.comboBoxPeriod.Text = "";
				this.comboBoxPeriod.Items.Add("1st Quarter");
				this.comboBoxPeriod.Items.Add("2nd Quarter");
				this.comboBoxPeriod.Items.Add("3rd Quarter");
				this.comboBoxPeriod.Items.Add("4th Quarter");
				// An out-of-range quarter, such as the zero left when PAWCurrentQuarter never ran,
				// falls back to the first quarter.
				if (1 > this.m_nPAWCurrentQuarter || this.m_nPAWCurrentQuarter > 4)
				{
					this.comboBoxPeriod.SelectedIndex = 0;
				}
				else
				{
					this.comboBoxPeriod.SelectedIndex = this.m_nPAWCurrentQuarter - 1;
				}
			}
			else if (strFrequency.Equals("Monthly"))
			{
				this.comboBoxYear.Visible = true;
				this.labelYear.Visible = true;
				this.ValidPRReportYears();
				this.comboBoxPeriod.Visible = true;
				this.labelPeriod.Visible = true;
				this.labelPeriod.Text = "&Month:";
				this.comboBoxPeriod.Enabled = true;
				this.comboBoxPeriod.Items.Clear();
				this.comboBoxPeriod.Text = "";
				this.comboBoxPeriod.Items.Add("January");
				this.comboBoxPeriod.Items.Add("February");
				this.comboBoxPeriod.Items.Add("March");
				this.comboBoxPeriod.Items.Add("April");
				this.comboBoxPeriod.Items.Add("May");
				this.comboBoxPeriod.Items.Add("June");
				this.comboBoxPeriod.Items.Add("July");
				this.comboBoxPeriod.Items.Add("August");
				this.comboBoxPeriod.Items.Add("September");
				this.comboBoxPeriod.Items.Add("October");
				this.comboBoxPeriod.Items.Add("November");
				this.comboBoxPeriod.Items.Add("December");
				if (1 > this.m_nPAWCurrentMonth || this.m_nPAWCurrentMonth > 12)
				{
					this.comboBoxPeriod.SelectedIndex = 0;
				}
				else
				{
					this.comboBoxPeriod.SelectedIndex = this.m_nPAWCurrentMonth - 1;
				}
			}
			else if (strFrequency.Equals("Daily"))
			{
				this.comboBoxPeriod.Items.Clear();
				this.comboBoxPeriod.Text = "";
				this.comboBoxPeriod.Enabled = false;
				this.labelStartDate.Visible = true;
				this.labelEndDate.Visible = true;
				this.dateTimePickerStartDate.Visible = true;
				this.dateTimePickerEndDate.Visible = true;
				DateTime dateTime = Convert.ToDateTime(this.m_strPAWTodaysDate);
				// The start picker's handler is detached while it is set, because the end picker
				// still holds its old value and the handler would switch the frequency to Date
				// Range.
				this.dateTimePickerStartDate.ValueChanged -= new System.EventHandler(this.dateTimePickerStartDate_ValueChanged);
				this.dateTimePickerStartDate.Value = dateTime;
				this.dateTimePickerStartDate.ValueChanged += new System.EventHandler(this.dateTimePickerStartDate_ValueChanged);
				// The end date is set to the same parsed value as the start, so its handler sees
				// equal dates and keeps Daily.
				this.dateTimePickerEndDate.Value = Convert.ToDateTime(this.m_strPAWTodaysDate);
			}
			else
			{
				this.comboBoxPeriod.Items.Clear();
				this.comboBoxPeriod.Text = "";
				this.comboBoxPeriod.Enabled = false;
				this.labelStartDate.Visible = true;
				this.labelEndDate.Visible = true;
				this.dateTimePickerStartDate.Visible = true;
				this.dateTimePickerEndDate.Visible = true;
			}
			this.SetDates();
		}

		/// <summary>
		/// Does nothing for an existing report. Otherwise it starts from the system date and
		/// derives the picker range from the frequency and period. Monthly selected index 1 gives
		/// month 2, and in a leap year GetDaysInMonth returns 29, so the range ends on the 29th.
		/// Quarterly third quarter starts in month 7 and ends in month 9 on day 30. Yearly spans 1
		/// January to 31 December. For Daily and Date Range the pickers keep their values and the
		/// year combo follows the start year. Convert.ToInt32 requires the year combo text to be
		/// numeric.
		/// </summary>
		private void SetDates()
		{
			string strMonth;
			string strYear;
			string[] strDateParts;
			string strDay;
			System.Globalization.Calendar gregorianCalendar = null;
			strMonth = null;
			strDay = null;
			strYear = null;
			string strStartDate = null;
			if (!this.radioButtonExistingReport.Checked)
			{
				gregorianCalendar = new System.Globalization.GregorianCalendar();
				DateTime dateTime = DateTime.Now;
				DateTime date = dateTime.Date;
				strMonth = date.Month.ToString();
				strDay = date.Day.ToString();
				strYear = date.Year.ToString();
				if (this.ComboBoxFrequency.Text.Equals("Date Range"))
				{
					this.comboBoxYear.Text = Convert.ToString(this.dateTimePickerStartDate.Value.Year);
				}
				else if (this.ComboBoxFrequency.Text.Equals("Daily"))
				{
					this.comboBoxYear.Text = Convert.ToString(this.dateTimePickerStartDate.Value.Year);
				}
				else if (this.ComboBoxFrequency.Text.Equals("Monthly"))
				{
					int selectedIndex = this.comboBoxPeriod.SelectedIndex + 1;
					strMonth = selectedIndex.ToString();
					strYear = this.comboBoxYear.Text;
					this.dateTimePickerStartDate.Value = new DateTime(Convert.ToInt32(strYear), Convert.ToInt32(strMonth), 1);
					strDay = Convert.ToString(gregorianCalendar.GetDaysInMonth(Convert.ToInt32(strYear), Convert.ToInt32(strMonth)));
					this.dateTimePickerEndDate.Value = new DateTime(Convert.ToInt32(strYear), Convert.ToInt32(strMonth), Convert.ToInt32(strDay));
				}
				else if (this.ComboBoxFrequency.Text.Equals("Quarterly"))
				{
					if (this.comboBoxPeriod.Text.Equals("1st Quarter"))
					{
						strMonth = "1";
					}
					else if (this.comboBoxPeriod.Text.Equals("2nd Quarter"))
					{
						strMonth = "4";
					}
					else if (this.comboBoxPeriod.Text.Equals("3rd Quarter"))
					{
						strMonth = "7";
					}
					else if (!this.comboBoxPeriod.Text.Equals("4th Quarter"))
					{
						System.Diagnostics.Debug.Assert(false, "Received am unanticipated Period value in AtrixFormFilter.h");
					}
					else
					{
						strMonth = "10";
					}
					if (!this.comboBoxYear.Text.Equals(""))
					{
						strYear = this.comboBoxYear.Text;
					}
					strDateParts = new string[] { strMonth, "/", "1", "/", strYear };
					strStartDate = string.Concat(strDateParts);
					this.dateTimePickerStartDate.Text = strStartDate;
					// A quarter's last month is its first month plus two, for example 10 gives 12.
					strMonth = Convert.ToString(Convert.ToInt32(strMonth) + 2);
					strDay = Convert.ToString(gregorianCalendar.GetDaysInMonth(Convert.ToInt32(strYear), Convert.ToInt32(strMonth)));
					this.dateTimePickerEndDate.Value = new DateTime(Convert.ToInt32(strYear), Convert.ToInt32(strMonth), Convert.ToInt32(strDay));
				}
				else if (!this.ComboBoxFrequency.Text.Equals("Yearly"))
				{
					System.Diagnostics.Debug.Assert(false, "Received an unanticipated Type value in AtrixFormFilter.h");
				}
				else
				{
					if (!this.comboBoxYear.Text.Equals(""))
					{
						strYear = this.comboBoxYear.Text;
					}
					this.dateTimePickerStartDate.Value = new DateTime(Convert.ToInt32(strYear), 1, 1);
					this.dateTimePickerEndDate.Value = new DateTime(Convert.ToInt32(strYear), 12, 31);
				}
			}
		}

		/// <summary>
		/// Changing the state refilters the list to that state's forms and selects the first, but
		/// it does not touch the OK button.
		/// </summary>
		private void comboBoxStateList_SelectedValueChanged(object sender, EventArgs e)
		{
			this.UpdateReportList(this.comboBoxStateList.Text);
			if (this.listBoxReportList.Items.Count > 0)
			{
				this.listBoxReportList.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// A double-click acts exactly like pressing OK.
		/// </summary>
		private void listBoxReportList_DoubleClick(object sender, EventArgs e)
		{
			this.buttonOK_Click(sender, e);
		}

		/// <summary>
		/// Offers the two payroll year strings and tries to select today's year. In this
		/// drop-down-only combo, Text selects only a matching item, so with no match SelectedIndex
		/// stays -1 and the first entry is chosen.
		/// </summary>
		private void ValidPRReportYears()
		{
			this.comboBoxYear.Items.Clear();
			this.comboBoxYear.Items.Add(this.m_strPAWBeginPayrollYrDate);
			this.comboBoxYear.Items.Add(this.m_strPAWEndPayrollYrDate);
			if (this.comboBoxYear.Items.Count > 0)
			{
				DateTime dateTime = Convert.ToDateTime(this.m_strPAWTodaysDate);
				this.comboBoxYear.Text = Convert.ToString(dateTime.Year);
				if (this.comboBoxYear.SelectedIndex == -1)
				{
					this.comboBoxYear.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// An unparsable date defaults the month to January rather than throwing.
		/// </summary>
		private void PAWCurrentMonth(string aDate)
		{
			try
			{
				DateTime dateTime = Convert.ToDateTime(aDate);
				this.m_nPAWCurrentMonth = dateTime.Month;
			}
			catch (Exception)
			{
				this.m_nPAWCurrentMonth = 1;
			}
		}

		/// <summary>
		/// Maps the today date's month to a quarter, for example month 8 gives 3; unlike
		/// PAWCurrentMonth a parse failure throws to the caller.
		/// </summary>
		private void PAWCurrentQuarter(string aDate)
		{

			DateTime dateTime = Convert.ToDateTime(aDate);
			if (1 <= dateTime.Month && dateTime.Month <= 3)
			{
				this.m_nPAWCurrentQuarter = 1;
			}
			else if (4 <= dateTime.Month && dateTime.Month <= 6)
			{
				this.m_nPAWCurrentQuarter = 2;
			}
			else if (7 <= dateTime.Month && dateTime.Month <= 9)
			{
				this.m_nPAWCurrentQuarter = 3;
			}
			else if (10 <= dateTime.Month && dateTime.Month <= 12)
			{
				this.m_nPAWCurrentQuarter = 4;
			}
			else
			{
				this.m_nPAWCurrentQuarter = 1;
			}
		}

		/// <summary>
		/// The window handle is passed as a 32-bit integer together with the help context.
		/// </summary>
		private void buttonHelp_Click(object sender, EventArgs e)
		{
			this.m_DataInterface.PRFormsHelp(this.Handle.ToInt32(), HelpLevel);
		}

		/// <summary>
		/// While Daily is chosen, any change that makes the two dates differ turns the frequency
		/// into Date Range. That only takes effect if the frequency list contains Date Range, which
		/// AdjustTypeOnFormSelection adds only for forms with no fixed period.
		/// </summary>
		private void dateTimePickerStartDate_ValueChanged(object sender, EventArgs e)
		{
			if (this.ComboBoxFrequency.Text.Equals("Daily"))
			{
				if (this.dateTimePickerStartDate.Value != this.dateTimePickerEndDate.Value)
				{
					this.ComboBoxFrequency.Text = "Date Range";
				}
			}
		}

		private void dateTimePickerEndDate_ValueChanged(object sender, EventArgs e)
		{
			if (this.ComboBoxFrequency.Text.Equals("Daily"))
			{
				if (this.dateTimePickerStartDate.Value != this.dateTimePickerEndDate.Value)
				{
					this.ComboBoxFrequency.Text = "Date Range";
				}
			}
		}

		/// <summary>
		/// The dialog is hidden before the subscription update window opens, and it is always
		/// cancelled and closed afterwards, whichever link was clicked.
		/// </summary>
		private void linkLabelMarketingText_Click(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string strLinkData = e.Link.LinkData.ToString();
			this.Visible = false;
			if (strLinkData.Equals("SyncSubscription"))
			{
				ActivationController.ShowSubscriptionUpdates();
			}
			base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			base.Close();
		}

		/// <summary>
		/// Releases the data interface when the dialog closes, whichever button or link caused it.
		/// </summary>
		private void AatrixFormFilter_Closing(object sender, CancelEventArgs e)
		{
			if (this.m_DataInterface != null)
			{
				this.m_DataInterface.ShutdownDataInterface();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool InitializePAWSubscriptionService()
		{
			try
			{
				this.m_PawSubscriptionProxy = this.NewProxyObject();
			}
			catch (Exception)
			{
			}
			int num;
			if (this.get_PAWSubscriptionService != null)
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			return num != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool VerifyEFileStateViaAtrix(PR_TaxRegistrationInfo LocalRegistrationInfo, ref int EFileAvailable, ref bool bErrorOccurred)
		{
			bool flag;
			int num;
			AUF_PR_CompanyData aUFPRCompanyDatum;
			string str;
			string str1 = null;
			aUFPRCompanyDatum = null;
			str = null;
			MessageBoxButtons messageBoxButton;

			EFileAvailable = 0;
			bErrorOccurred = false;
			try
			{
				// The proxy is created on first use and reused on later calls.
				if (this.m_PawSubscriptionProxy == null && !this.InitializePAWSubscriptionService())
				{
					str1 = "Could not initialize web communication.";
					messageBoxButton = MessageBoxButtons.OK;
					MessageBox.Show(this, str1, "Ledgerline Desktop", messageBoxButton);
					bErrorOccurred = true;
					flag = false;
				}
				else
				{
					this.m_nNumOfEINs = LocalRegistrationInfo.NumEINs;
					this.m_nTaxPackage = LocalRegistrationInfo.TaxPackage;
					this.m_strPackageExpirationDate = this.m_DataInterface.GetEFileSubscriptionEndDate();
					if (!this.get_AtrixWebServiceAvailable)
					{
						EFileAvailable = 3;
						bErrorOccurred = true;
						flag = false;
					}
					else
					{
						aUFPRCompanyDatum = new AUF_PR_CompanyData();
						if (!this.m_DataInterface.GetCompanyData(aUFPRCompanyDatum))
						{
							bErrorOccurred = true;
							flag = false;
						}
						else
						{
							// The service takes the EIN with its dashes removed.
							str = AatrixFormFilter.FormatEINForAtrix(aUFPRCompanyDatum.strEIN);
							num = this.get_PAWSubscriptionService.updatePAWSubscription(this.VendorLogin, str, LocalRegistrationInfo.strCustID, this.m_nNumOfEINs, this.m_strPackageExpirationDate, this.m_nTaxPackage);
							this.m_bClientConnectedToWebService = true;
							if (num == -1 || num == 1)
							{
								EFileAvailable = 1;
								flag = true;
							}
							else if (num == 0)
							{
								EFileAvailable = 2;
								flag = false;
							}
							else if (num != -2)
							{
								flag = false;
							}
							else
							{
								EFileAvailable = 4;
								flag = false;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				EFileAvailable = 3;
				bErrorOccurred = true;
				this.m_bClientConnectedToWebService = false;
				flag = false;
			}
			return flag;
		}

		private PRFormsExporter.IPawSubscriptionProxy NewProxyObject()
		{
			PRFormsExporter.IPawSubscriptionProxy pawSubscriptionProxy;
			bool flag;
			flag = this.m_DataInterface.UseProdutionAtrixWebService();
			if (flag)
			{
				pawSubscriptionProxy = new PRFormsExporter.Production.PAWSubscriptionService();
			}
			else
			{
				pawSubscriptionProxy = new PRFormsExporter.PAWSubscriptionService();
			}
			return pawSubscriptionProxy;
		}

		/// <summary>
		/// Removes every dash, for example "12-3456789" becomes "123456789"; an EIN with no dash is
		/// returned unchanged.
		/// </summary>
		private static string FormatEINForAtrix(string argEIN)
		{
			string str = null;
			str = null;
			string str1;
			int num = argEIN.IndexOf('-');
			if (num <= -1)
			{
				str = argEIN;
			}
			else
			{
				str = argEIN.Replace("-", string.Empty);
			}
			str1 = str;
			return str1;
		}

		/// <summary>
		/// Status messages appear only in the data interface's diagnostic mode, so normal users
		/// never see them.
		/// </summary>
		private void DisplayWebServiceStatusMsgBox(string msg)
		{
			if (this.m_DataInterface.GetbDataInterfaceDiagnosticMode())
			{
				MessageBox.Show(this, msg, "Ledgerline Desktop", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Leaves m_unMode unchanged for sample, trial or educational companies, for a system date
		/// before a fixed cutoff, or when stored registration lacks e-file, has zero EINs or has
		/// tax package 25 or 8. If the registration read fails, the service is still asked with an
		/// empty registration object.
		/// </summary>
		private void DetermineE_FileState()
		{
			bool @do = true;
			PR_TaxRegistrationInfo presult = null;
			bool flag;
			int num;
			bool flag2;
			int num2;
			DateTime dateTime;
			DateTime now1;
			DateTime dateTime1 = Convert.ToDateTime(this.m_strPAWTodaysDate);
			now1 = DateTime.Now;
			DateTime date = now1.Date;
			if (this.m_bSampleCompany || this.m_bTrialVersion || this.m_bEducationalVersion)
			{
				this.DisplayWebServiceStatusMsgBox("EFile not available - Sample co.");
				return;
			}
			try
			{
				dateTime = Convert.ToDateTime("12/01/2006");
				if (DateTime.Compare(date, dateTime) < 0)
				{
					this.DisplayWebServiceStatusMsgBox("EFile not available - System vs PAS date.");
					return;
				}
			}
			catch (Exception)
			{
				this.DisplayWebServiceStatusMsgBox("EFile not available - Date Time Exception.");
				return;
			}
			presult = new PR_TaxRegistrationInfo();
			flag2 = false;
			if (this.m_DataInterface.GetLatestTaxRegistrationInfo(presult))
			{
				flag2 = presult.RegisteredForEFile;
				if (flag2 != @do)
				{
					this.DisplayWebServiceStatusMsgBox("EFile not available - No e-file registration in the Entitlement.");
					return;
				}
				else
				{
					if (presult.NumEINs == 0)
					{
						this.DisplayWebServiceStatusMsgBox("EFile not available - Nbr EINs 0.");
						return;
					}
					else if (presult.TaxPackage == 25 || presult.TaxPackage == 8)
					{
						this.DisplayWebServiceStatusMsgBox("EFile not available - Bad tax pkg Id (25 or 8).");
						return;
					}
				}
			}
			num2 = 0;
			bool flag3 = false;
			flag = false;
			this.VerifyEFileStateViaAtrix(presult, ref num2, ref flag3);
			num = num2;
			// The service code is shifted down by one for the switch. Codes 1, 3 and 4 add the
			// EFILE flag (32). Code 2 adds only EIN_OVER_LIMIT (64), and code 0 matches no case
			// and adds nothing.
			num = num - 1;
			switch (num)
			{
				case 0:
				{
					flag = true;
					this.DisplayWebServiceStatusMsgBox("Web Service: EFile available.");
					break;
				}
				case 1:
				{
					this.DisplayWebServiceStatusMsgBox("Web Service: EFile not available.");
					this.m_unMode = this.m_unMode | (uint)AatrixFormFilter.ms_EIN_OVER_LIMIT;
					break;
				}
				case 2:
				{
					flag = true;
					this.DisplayWebServiceStatusMsgBox("Web Service: Web Service not available.");
					break;
				}
				case 3:
				{
					flag = true;
					this.DisplayWebServiceStatusMsgBox("Web Service: EFile expired.");
					break;
				}
			}
			if (!flag)
			{
				return;
			}
			this.m_unMode = this.m_unMode | (uint)AatrixFormFilter.ms_EFILE;
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		/// <summary>
		/// Builds the designer layout and wires every event handler. Federal starts checked, the
		/// state, year, period and frequency combos are drop-down-only, and the notification icon
		/// starts hidden. Load and Closing are hooked to the form's own handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = null;
			this.components = new System.ComponentModel.Container ();
			resources = new System.ComponentModel.ComponentResourceManager(typeof(AatrixFormFilter));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.labelFormDescription = new System.Windows.Forms.Label();
			this.listBoxReportList = new System.Windows.Forms.ListBox();
			this.groupBoxFormSelection = new System.Windows.Forms.GroupBox();
			this.labelSelectAFormType = new System.Windows.Forms.Label();
			this.comboBoxStateList = new System.Windows.Forms.ComboBox();
			this.radioButtonExistingReport = new System.Windows.Forms.RadioButton();
			this.radioButtonNewState = new System.Windows.Forms.RadioButton();
			this.radioButtonNewFederal = new System.Windows.Forms.RadioButton();
			this.labelReportList = new System.Windows.Forms.Label();
			this.labelDescription = new System.Windows.Forms.Label();
			this.groupBoxFilingPeriod = new System.Windows.Forms.GroupBox();
			this.comboBoxYear = new System.Windows.Forms.ComboBox();
			this.dateTimePickerEndDate = new System.Windows.Forms.DateTimePicker();
			this.dateTimePickerStartDate = new System.Windows.Forms.DateTimePicker();
			this.labelEndDate = new System.Windows.Forms.Label();
			this.labelStartDate = new System.Windows.Forms.Label();
			this.comboBoxPeriod = new System.Windows.Forms.ComboBox();
			this.ComboBoxFrequency = new System.Windows.Forms.ComboBox();
			this.labelYear = new System.Windows.Forms.Label();
			this.labelPeriod = new System.Windows.Forms.Label();
			this.labelFilingType = new System.Windows.Forms.Label();
			this.groupBoxSelectEmployeesForW2s = new System.Windows.Forms.GroupBox();
			this.comboBoxSelectionType = new System.Windows.Forms.ComboBox();
			this.labelTo = new System.Windows.Forms.Label();
			this.labelFrom = new System.Windows.Forms.Label();
			this.labelType = new System.Windows.Forms.Label();
			this.linkLabelMarketingText = new System.Windows.Forms.LinkLabel();
			this.whatsThisProvider1 = new Sage.Zenvato.UI.Controls.WhatsThisProvider(this.components);
			this.advisorNotificationIcon = new Sage.Zenvato.UI.Controls.AdvisorNotificationIcon();
			this.groupBoxFormSelection.SuspendLayout();
			this.groupBoxFilingPeriod.SuspendLayout();
			this.groupBoxSelectEmployeesForW2s.SuspendLayout();
			base.SuspendLayout();
			this.buttonOK.Location = new System.Drawing.Point(528, 30);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "&OK";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.buttonOK, true);
			this.whatsThisProvider1.SetWhatsThisID(this.buttonOK, 0);
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.buttonCancel.Location = new System.Drawing.Point(528, 62);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "&Cancel";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.buttonCancel, true);
			this.whatsThisProvider1.SetWhatsThisID(this.buttonCancel, 0);
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.buttonHelp.Location = new System.Drawing.Point(528, 94);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(72, 23);
			this.buttonHelp.TabIndex = 5;
			this.buttonHelp.Text = "&Help";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.buttonHelp, true);
			this.whatsThisProvider1.SetWhatsThisID(this.buttonHelp, 0);
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			this.labelFormDescription.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelFormDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelFormDescription.Location = new System.Drawing.Point(352, 40);
			this.labelFormDescription.Name = "labelFormDescription";
			this.labelFormDescription.Size = new System.Drawing.Size(144, 112);
			this.labelFormDescription.TabIndex = 34;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelFormDescription, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelFormDescription, 0);
			this.listBoxReportList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.listBoxReportList.Location = new System.Drawing.Point(176, 40);
			this.listBoxReportList.Name = "listBoxReportList";
			this.listBoxReportList.Size = new System.Drawing.Size(160, 108);
			this.listBoxReportList.TabIndex = 4;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.listBoxReportList, true);
			this.whatsThisProvider1.SetWhatsThisID(this.listBoxReportList, 0);
			this.listBoxReportList.DoubleClick += new System.EventHandler(this.listBoxReportList_DoubleClick);
			this.listBoxReportList.SelectedValueChanged += new System.EventHandler(this.listBoxReportList_SelectedValueChanged);
			this.groupBoxFormSelection.Controls.Add(this.labelSelectAFormType);
			this.groupBoxFormSelection.Controls.Add(this.comboBoxStateList);
			this.groupBoxFormSelection.Controls.Add(this.radioButtonExistingReport);
			this.groupBoxFormSelection.Controls.Add(this.radioButtonNewState);
			this.groupBoxFormSelection.Controls.Add(this.radioButtonNewFederal);
			this.groupBoxFormSelection.Controls.Add(this.labelReportList);
			this.groupBoxFormSelection.Controls.Add(this.listBoxReportList);
			this.groupBoxFormSelection.Controls.Add(this.labelFormDescription);
			this.groupBoxFormSelection.Controls.Add(this.labelDescription);
			this.groupBoxFormSelection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBoxFormSelection.Location = new System.Drawing.Point(8, 16);
			this.groupBoxFormSelection.Name = "groupBoxFormSelection";
			this.groupBoxFormSelection.Size = new System.Drawing.Size(508, 164);
			this.groupBoxFormSelection.TabIndex = 0;
			this.groupBoxFormSelection.TabStop = false;
			this.groupBoxFormSelection.Text = "Select a form";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.groupBoxFormSelection, true);
			this.whatsThisProvider1.SetWhatsThisID(this.groupBoxFormSelection, 0);
			this.labelSelectAFormType.AutoSize = true;
			this.labelSelectAFormType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSelectAFormType.Location = new System.Drawing.Point(8, 24);
			this.labelSelectAFormType.Name = "labelSelectAFormType";
			this.labelSelectAFormType.Size = new System.Drawing.Size(86, 13);
			this.labelSelectAFormType.TabIndex = 40;
			this.labelSelectAFormType.Text = "Select form type:";
			this.labelSelectAFormType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelSelectAFormType, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelSelectAFormType, 0);
			this.comboBoxStateList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxStateList.Location = new System.Drawing.Point(104, 72);
			this.comboBoxStateList.Name = "comboBoxStateList";
			this.comboBoxStateList.Size = new System.Drawing.Size(52, 21);
			this.comboBoxStateList.TabIndex = 2;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.comboBoxStateList, true);
			this.whatsThisProvider1.SetWhatsThisID(this.comboBoxStateList, 0);
			this.comboBoxStateList.SelectedValueChanged += new System.EventHandler(this.comboBoxStateList_SelectedValueChanged);
			this.radioButtonExistingReport.Location = new System.Drawing.Point(24, 96);
			this.radioButtonExistingReport.Name = "radioButtonExistingReport";
			this.radioButtonExistingReport.Size = new System.Drawing.Size(104, 24);
			this.radioButtonExistingReport.TabIndex = 3;
			this.radioButtonExistingReport.Text = "&Existing Form";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.radioButtonExistingReport, true);
			this.whatsThisProvider1.SetWhatsThisID(this.radioButtonExistingReport, 0);
			this.radioButtonExistingReport.CheckedChanged += new System.EventHandler(this.radioButtonExistingReport_CheckedChanged);
			this.radioButtonNewState.Location = new System.Drawing.Point(24, 72);
			this.radioButtonNewState.Name = "radioButtonNewState";
			this.radioButtonNewState.Size = new System.Drawing.Size(52, 24);
			this.radioButtonNewState.TabIndex = 1;
			this.radioButtonNewState.Text = "&State";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.radioButtonNewState, true);
			this.whatsThisProvider1.SetWhatsThisID(this.radioButtonNewState, 0);
			this.radioButtonNewState.CheckedChanged += new System.EventHandler(this.radioButtonNewState_CheckedChanged);
			this.radioButtonNewFederal.Checked = true;
			this.radioButtonNewFederal.Location = new System.Drawing.Point(24, 48);
			this.radioButtonNewFederal.Name = "radioButtonNewFederal";
			this.radioButtonNewFederal.Size = new System.Drawing.Size(68, 24);
			this.radioButtonNewFederal.TabIndex = 0;
			this.radioButtonNewFederal.TabStop = true;
			this.radioButtonNewFederal.Text = "&Federal";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.radioButtonNewFederal, true);
			this.whatsThisProvider1.SetWhatsThisID(this.radioButtonNewFederal, 0);
			this.radioButtonNewFederal.CheckedChanged += new System.EventHandler(this.radioButtonNewFederal_CheckedChanged);
			this.labelReportList.AutoSize = true;
			this.labelReportList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelReportList.Location = new System.Drawing.Point(168, 24);
			this.labelReportList.Name = "labelReportList";
			this.labelReportList.Size = new System.Drawing.Size(84, 13);
			this.labelReportList.TabIndex = 39;
			this.labelReportList.Text = "&Available Forms:";
			this.labelReportList.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelReportList, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelReportList, 0);
			this.labelDescription.AutoSize = true;
			this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelDescription.Location = new System.Drawing.Point(344, 24);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(63, 13);
			this.labelDescription.TabIndex = 38;
			this.labelDescription.Text = "Description:";
			this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelDescription, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelDescription, 0);
			this.groupBoxFilingPeriod.Controls.Add(this.comboBoxYear);
			this.groupBoxFilingPeriod.Controls.Add(this.dateTimePickerEndDate);
			this.groupBoxFilingPeriod.Controls.Add(this.dateTimePickerStartDate);
			this.groupBoxFilingPeriod.Controls.Add(this.labelEndDate);
			this.groupBoxFilingPeriod.Controls.Add(this.labelStartDate);
			this.groupBoxFilingPeriod.Controls.Add(this.comboBoxPeriod);
			this.groupBoxFilingPeriod.Controls.Add(this.ComboBoxFrequency);
			this.groupBoxFilingPeriod.Controls.Add(this.labelYear);
			this.groupBoxFilingPeriod.Controls.Add(this.labelPeriod);
			this.groupBoxFilingPeriod.Controls.Add(this.labelFilingType);
			this.groupBoxFilingPeriod.Location = new System.Drawing.Point(8, 204);
			this.groupBoxFilingPeriod.Name = "groupBoxFilingPeriod";
			this.groupBoxFilingPeriod.Size = new System.Drawing.Size(260, 132);
			this.groupBoxFilingPeriod.TabIndex = 1;
			this.groupBoxFilingPeriod.TabStop = false;
			this.groupBoxFilingPeriod.Text = "Select filing period";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.groupBoxFilingPeriod, true);
			this.whatsThisProvider1.SetWhatsThisID(this.groupBoxFilingPeriod, 0);
			this.comboBoxYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxYear.Location = new System.Drawing.Point(76, 56);
			this.comboBoxYear.Name = "comboBoxYear";
			this.comboBoxYear.Size = new System.Drawing.Size(124, 21);
			this.comboBoxYear.TabIndex = 48;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.comboBoxYear, true);
			this.whatsThisProvider1.SetWhatsThisID(this.comboBoxYear, 0);
			this.dateTimePickerEndDate.CalendarFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dateTimePickerEndDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dateTimePickerEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateTimePickerEndDate.Location = new System.Drawing.Point(80, 92);
			this.dateTimePickerEndDate.Name = "dateTimePickerEndDate";
			this.dateTimePickerEndDate.Size = new System.Drawing.Size(124, 20);
			this.dateTimePickerEndDate.TabIndex = 8;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.dateTimePickerEndDate, true);
			this.whatsThisProvider1.SetWhatsThisID(this.dateTimePickerEndDate, 0);
			this.dateTimePickerEndDate.ValueChanged += new System.EventHandler(this.dateTimePickerEndDate_ValueChanged);
			this.dateTimePickerStartDate.CalendarFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dateTimePickerStartDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dateTimePickerStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateTimePickerStartDate.Location = new System.Drawing.Point(76, 56);
			this.dateTimePickerStartDate.Name = "dateTimePickerStartDate";
			this.dateTimePickerStartDate.Size = new System.Drawing.Size(124, 20);
			this.dateTimePickerStartDate.TabIndex = 7;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.dateTimePickerStartDate, true);
			this.whatsThisProvider1.SetWhatsThisID(this.dateTimePickerStartDate, 0);
			this.dateTimePickerStartDate.ValueChanged += new System.EventHandler(this.dateTimePickerStartDate_ValueChanged);
			this.labelEndDate.AutoSize = true;
			this.labelEndDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelEndDate.Location = new System.Drawing.Point(11, 92);
			this.labelEndDate.Name = "labelEndDate";
			this.labelEndDate.Size = new System.Drawing.Size(55, 13);
			this.labelEndDate.TabIndex = 46;
			this.labelEndDate.Text = "E&nd Date:";
			this.labelEndDate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelEndDate, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelEndDate, 0);
			this.labelStartDate.AutoSize = true;
			this.labelStartDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelStartDate.Location = new System.Drawing.Point(7, 60);
			this.labelStartDate.Name = "labelStartDate";
			this.labelStartDate.Size = new System.Drawing.Size(58, 13);
			this.labelStartDate.TabIndex = 45;
			this.labelStartDate.Text = "Start &Date:";
			this.labelStartDate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelStartDate, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelStartDate, 0);
			this.comboBoxPeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPeriod.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.comboBoxPeriod.Location = new System.Drawing.Point(76, 88);
			this.comboBoxPeriod.Name = "comboBoxPeriod";
			this.comboBoxPeriod.Size = new System.Drawing.Size(124, 21);
			this.comboBoxPeriod.TabIndex = 42;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.comboBoxPeriod, true);
			this.whatsThisProvider1.SetWhatsThisID(this.comboBoxPeriod, 0);
			this.ComboBoxFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboBoxFrequency.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ComboBoxFrequency.Location = new System.Drawing.Point(76, 24);
			this.ComboBoxFrequency.Name = "ComboBoxFrequency";
			this.ComboBoxFrequency.Size = new System.Drawing.Size(124, 21);
			this.ComboBoxFrequency.TabIndex = 6;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.ComboBoxFrequency, true);
			this.whatsThisProvider1.SetWhatsThisID(this.ComboBoxFrequency, 0);
			this.ComboBoxFrequency.SelectedValueChanged += new System.EventHandler(this.ComboBoxFrequency_SelectedValueChanged);
			this.labelYear.AutoSize = true;
			this.labelYear.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelYear.Location = new System.Drawing.Point(34, 60);
			this.labelYear.Name = "labelYear";
			this.labelYear.Size = new System.Drawing.Size(32, 13);
			this.labelYear.TabIndex = 40;
			this.labelYear.Text = "&Year:";
			this.labelYear.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelYear, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelYear, 0);
			this.labelPeriod.AllowDrop = true;
			this.labelPeriod.AutoSize = true;
			this.labelPeriod.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelPeriod.Location = new System.Drawing.Point(25, 92);
			this.labelPeriod.Name = "labelPeriod";
			this.labelPeriod.Size = new System.Drawing.Size(40, 13);
			this.labelPeriod.TabIndex = 39;
			this.labelPeriod.Text = "Period:";
			this.labelPeriod.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelPeriod, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelPeriod, 0);
			this.labelFilingType.AutoSize = true;
			this.labelFilingType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelFilingType.Location = new System.Drawing.Point(4, 28);
			this.labelFilingType.Name = "labelFilingType";
			this.labelFilingType.Size = new System.Drawing.Size(60, 13);
			this.labelFilingType.TabIndex = 0;
			this.labelFilingType.Text = "F&requency:";
			this.labelFilingType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelFilingType, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelFilingType, 0);
			this.groupBoxSelectEmployeesForW2s.Controls.Add(this.comboBoxSelectionType);
			this.groupBoxSelectEmployeesForW2s.Controls.Add(this.labelTo);
			this.groupBoxSelectEmployeesForW2s.Controls.Add(this.labelFrom);
			this.groupBoxSelectEmployeesForW2s.Controls.Add(this.labelType);
			this.groupBoxSelectEmployeesForW2s.Location = new System.Drawing.Point(276, 204);
			this.groupBoxSelectEmployeesForW2s.Name = "groupBoxSelectEmployeesForW2s";
			this.groupBoxSelectEmployeesForW2s.Size = new System.Drawing.Size(240, 132);
			this.groupBoxSelectEmployeesForW2s.TabIndex = 2;
			this.groupBoxSelectEmployeesForW2s.TabStop = false;
			this.groupBoxSelectEmployeesForW2s.Text = "Select employees for W-2s";
			this.whatsThisProvider1.SetWhatsThisEnabled(this.groupBoxSelectEmployeesForW2s, true);
			this.whatsThisProvider1.SetWhatsThisID(this.groupBoxSelectEmployeesForW2s, 0);
			this.comboBoxSelectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSelectionType.Location = new System.Drawing.Point(44, 24);
			this.comboBoxSelectionType.Name = "comboBoxSelectionType";
			this.comboBoxSelectionType.Size = new System.Drawing.Size(184, 21);
			this.comboBoxSelectionType.TabIndex = 40;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.comboBoxSelectionType, true);
			this.whatsThisProvider1.SetWhatsThisID(this.comboBoxSelectionType, 0);
			this.comboBoxSelectionType.SelectedValueChanged += new System.EventHandler(this.comboBoxSelectionType_SelectedValueChanged);
			this.labelTo.AutoSize = true;
			this.labelTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelTo.Location = new System.Drawing.Point(20, 92);
			this.labelTo.Name = "labelTo";
			this.labelTo.Size = new System.Drawing.Size(23, 13);
			this.labelTo.TabIndex = 49;
			this.labelTo.Text = "&To:";
			this.labelTo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelTo, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelTo, 0);
			this.labelFrom.AutoSize = true;
			this.labelFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelFrom.Location = new System.Drawing.Point(7, 60);
			this.labelFrom.Name = "labelFrom";
			this.labelFrom.Size = new System.Drawing.Size(33, 13);
			this.labelFrom.TabIndex = 48;
			this.labelFrom.Text = "Fro&m:";
			this.labelFrom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelFrom, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelFrom, 0);
			this.labelType.AutoSize = true;
			this.labelType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelType.Location = new System.Drawing.Point(8, 28);
			this.labelType.Name = "labelType";
			this.labelType.Size = new System.Drawing.Size(34, 13);
			this.labelType.TabIndex = 47;
			this.labelType.Text = "Ty&pe:";
			this.labelType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.labelType, true);
			this.whatsThisProvider1.SetWhatsThisID(this.labelType, 0);
			this.linkLabelMarketingText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.linkLabelMarketingText.Location = new System.Drawing.Point(12, 344);
			this.linkLabelMarketingText.Name = "linkLabelMarketingText";
			this.linkLabelMarketingText.Size = new System.Drawing.Size(504, 81);
			this.linkLabelMarketingText.TabIndex = 6;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.linkLabelMarketingText, true);
			this.whatsThisProvider1.SetWhatsThisID(this.linkLabelMarketingText, 0);
			this.linkLabelMarketingText.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelMarketingText_Click);
			this.whatsThisProvider1.FormName = "AatrixFormFilter";
			this.advisorNotificationIcon.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.advisorNotificationIcon.BackgroundImage = (System.Drawing.Image)resources.GetObject("advisorNotificationIcon.BackgroundImage");
			this.advisorNotificationIcon.Cursor = System.Windows.Forms.Cursors.Hand;
			this.advisorNotificationIcon.Location = new System.Drawing.Point(583, 8);
			this.advisorNotificationIcon.Name = "advisorNotificationIcon";
			this.advisorNotificationIcon.OnModalWindow = true;
			this.advisorNotificationIcon.Size = new System.Drawing.Size(16, 16);
			this.advisorNotificationIcon.TabIndex = 0;
			this.advisorNotificationIcon.TabStop = false;
			this.advisorNotificationIcon.Visible = false;
			this.whatsThisProvider1.SetWhatsThisEnabled(this.advisorNotificationIcon, false);
			this.whatsThisProvider1.SetWhatsThisID(this.advisorNotificationIcon, 0);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(610, 432);
			this.Controls.Add(this.advisorNotificationIcon);
			this.Controls.Add(this.linkLabelMarketingText);
			this.Controls.Add(this.groupBoxSelectEmployeesForW2s);
			this.Controls.Add(this.groupBoxFilingPeriod);
			this.Controls.Add(this.groupBoxFormSelection);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = "AatrixFormFilter";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Payroll Tax Form Selector";
			this.whatsThisProvider1.SetWhatsThisEnabled(this, false);
			this.whatsThisProvider1.SetWhatsThisID(this, 0);
			this.Load += new System.EventHandler(this.AatrixFormFilter_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AatrixFormFilter_Closing);
			this.groupBoxFormSelection.ResumeLayout(false);
			this.groupBoxFormSelection.PerformLayout();
			this.groupBoxFilingPeriod.ResumeLayout(false);
			this.groupBoxFilingPeriod.PerformLayout();
			this.groupBoxSelectEmployeesForW2s.ResumeLayout(false);
			this.groupBoxSelectEmployeesForW2s.PerformLayout();
			base.ResumeLayout(false);
		}

		/// <summary>
		/// One record per line of the form list file, with fields in the file's column order;
		/// LoadFormRecords never sets the two path fields.
		/// </summary>
		private class AatrixForm
		{
			public string FormName;

			public string DisplayName;

			public string StateAbbrev;

			public string FormType;

			public string ModifyDate;

			public string Unused;

			public string ReportPeriod;

			public string DataBreakout;

			public string Description;

			public string PAWCompanyPath;

			public string AatrixProgramPath;

			/// <summary>
			/// The list box displays items through ToString, so each form is listed by its display
			/// name.
			/// </summary>
			public override string ToString()
			{
				return this.DisplayName;
			}
		}
	}
}
