/*
 * Event handlers for the payroll tax-form selection dialog. On load, the handler creates the
 * payroll data interface and reads the form records. Only if the records load does it add the two
 * employee pickers, set up the controls and work out the e-file state. Picking a form shows its
 * description and enables OK, and also enables employee selection when the form is a W2. OK either
 * sets only the history mode bit for an existing form, or copies the chosen form, dates, report
 * period, data breakout and employee range into the m_ fields. CheckTaxRegistration decides
 * whether new forms are allowed, and DetermineE_FileState_NoDlg applies that check when no dialog
 * is shown.
 */
using System;
using System.Collections;
using System.Globalization;
using PRForms;
using Sage.SBD.ACS.Framework.Common;
using Sage.Zenvato.UI.Controls;

namespace PRFormsUI
{
	internal partial class AatrixFormFilter
	{
		private void AatrixFormFilter_Load(object sender, EventArgs e)
		{
			this.m_DataInterface = new CPAWPayrollDataInterface(this.m_strPAWCompanyPath);
			this.m_AatrixFormArrayList = new ArrayList();
			// The data interface and form list must exist before LoadFormRecords runs. If it
			// fails, the handler returns before the employee pickers are created or the controls
			// are initialised.
			if (!this.LoadFormRecords())
			{
				return;
			}
			// Both employee pickers are built in code and placed in the W2 group box, with From
			// above To (y 56 and 88) and both the same size.
			this.employeeSDEFrom = new EmployeeSDEControl();
			this.employeeSDEFrom.Name = "employeeSDEFrom";
			this.employeeSDEFrom.Location = new System.Drawing.Point(44, 56);
			this.employeeSDEFrom.Size = new System.Drawing.Size(184, 21);
			this.employeeSDETo = new EmployeeSDEControl();
			this.employeeSDETo.Name = "employeeSDETo";
			this.employeeSDETo.Location = new System.Drawing.Point(44, 88);
			this.employeeSDETo.Size = new System.Drawing.Size(184, 21);
			this.groupBoxSelectEmployeesForW2s.Controls.Add(this.employeeSDEFrom);
			this.groupBoxSelectEmployeesForW2s.Controls.Add(this.employeeSDETo);
			this.InitializeControls();
			this.comboBoxSelectionType.SelectedIndex = 0;
			this.DetermineE_FileState();
			// Windows gives the same message identifier to every process that registers this name.
			this.Win32GetNotificationIconMessage = Win32.RegisterWindowMessage("AdvisorNotificationIconMessage");
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// An existing form needs no list selection: only the history bit is added to m_unMode,
			// and the dialog closes with OK.
			if (this.radioButtonExistingReport.Checked)
			{
				this.m_unMode = this.m_unMode | (uint)AatrixFormFilter.ms_HISTORY;
			}
			else
			{
				AatrixFormFilter.AatrixForm aatrixForm = this.listBoxReportList.SelectedItem as AatrixFormFilter.AatrixForm;
				// If validation fails or nothing is selected, the handler returns and the dialog
				// stays open.
				if (!this.ValidateFormSelectedOnOK() || aatrixForm == null)
				{
					return;
				}
				// the period and year combos have no handlers of their own: bring the dates in step
				this.SetDates();
				// The mode bits are ORed in, so any bits already in m_unMode are kept.
				this.m_unMode = this.m_unMode | (uint)AatrixFormFilter.ms_NORMAL;
				this.m_unFederalOrState = (uint)(this.radioButtonNewState.Checked ? AatrixFormFilter.ms_STATE : AatrixFormFilter.ms_FEDERAL);
				this.m_strFormName = aatrixForm.FormName;
				this.m_strState = aatrixForm.StateAbbrev;
				this.m_strFormType = aatrixForm.FormType;
				// Both dates use month/day/year without leading zeros in the invariant culture, so
				// the text does not depend on the user's regional settings.
				this.m_strStartDate = this.dateTimePickerStartDate.Value.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
				this.m_strEndDate = this.dateTimePickerEndDate.Value.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
				this.m_strYear = this.comboBoxYear.Text;
				// The zero-based period index becomes a one-based number: the first entry gives 1,
				// the fourth gives 4.
				this.m_unPeriodQuarter = (uint)(this.comboBoxPeriod.SelectedIndex + 1);
				// Any frequency text other than the four names, including empty text, falls
				// through to ms_RP_ANY.
				switch (this.ComboBoxFrequency.Text)
				{
					case "Yearly":
						this.m_unReportPeriod = (uint)AatrixFormFilter.ms_RP_ANNUAL;
						break;
					case "Quarterly":
						this.m_unReportPeriod = (uint)AatrixFormFilter.ms_RP_QUARTERLY;
						break;
					case "Monthly":
						this.m_unReportPeriod = (uint)AatrixFormFilter.ms_RP_MONTHLY;
						break;
					case "Daily":
						this.m_unReportPeriod = (uint)AatrixFormFilter.ms_RP_DAILY;
						break;
					default:
						this.m_unReportPeriod = (uint)AatrixFormFilter.ms_RP_ANY;
						break;
				}
				// forms.txt gives the data breakout as its ms_DB_* code
				uint.TryParse(aatrixForm.DataBreakout, out this.m_unDataBreakout);
				// the employee ranges: From alone for "Equal to", From and To for "Range"
				this.m_EmpRangeList = new ArrayList();
				this.m_bAllEmpSelected = this.comboBoxSelectionType.Text.Equals("All");
				if (!this.m_bAllEmpSelected)
				{
					// Any selection type other than All adds From, so text other than Equal to or
					// Range is handled like Equal to.
					this.m_strFirstEmployeeID = this.employeeSDEFrom.Text;
					this.m_EmpRangeList.Add(this.m_strFirstEmployeeID);
					if (this.comboBoxSelectionType.Text.Equals("Range"))
					{
						this.m_strLastEmployeeID = this.employeeSDETo.Text;
						this.m_EmpRangeList.Add(this.m_strLastEmployeeID);
					}
				}
				// This counts range entries, not employees: 0 for All, 1 for Equal to and 2 for
				// Range.
				this.m_nSelectedEmployeeCount = this.m_EmpRangeList.Count;
			}
			// DialogResult is set before Close, so the caller sees OK and can then read the m_
			// fields.
			base.DialogResult = System.Windows.Forms.DialogResult.OK;
			base.Close();
		}

		private void listBoxReportList_SelectedValueChanged(object sender, EventArgs e)
		{
			AatrixFormFilter.AatrixForm aatrixForm = this.listBoxReportList.SelectedItem as AatrixFormFilter.AatrixForm;
			// When nothing is selected, the description and the OK button are left as they were.
			if (aatrixForm == null)
			{
				return;
			}
			this.labelFormDescription.Text = aatrixForm.Description;
			this.AdjustTypeOnFormSelection(aatrixForm);
			// Employee selection is enabled only when the form type is exactly W2, compared
			// case-sensitively.
			this.groupBoxSelectEmployeesForW2s.Enabled = aatrixForm.FormType.Equals("W2");
			this.buttonOK.Enabled = true;
		}

		private void comboBoxSelectionType_SelectedValueChanged(object sender, EventArgs e)
		{
			// Range enables both From and To, and Equal to enables only From. Any other text, such
			// as All, disables both.
			bool bTo = this.comboBoxSelectionType.Text.Equals("Range");
			bool bFrom = bTo || this.comboBoxSelectionType.Text.Equals("Equal to");
			this.labelFrom.Enabled = bFrom;
			this.employeeSDEFrom.Enabled = bFrom;
			this.labelTo.Enabled = bTo;
			this.employeeSDETo.Enabled = bTo;
		}

		// true while the payroll tax-form entitlement runs, through its grace date
		private bool CheckTaxRegistration()
		{
			// A current subscription is enough on its own; the grace date is checked only when the
			// subscription is not current.
			if (this.IsTaxServiceSubscriptionCurrent())
			{
				return true;
			}
			// Educational and trial copies get no grace period, and neither does a company with no
			// grace date.
			if (this.m_bEducationalVersion || this.m_bTrialVersion || this.m_bTrailQuantum || string.IsNullOrEmpty(this.m_strRegisteredThroughGraceDate))
			{
				return false;
			}
			try
			{
				DateTime dateTime = Convert.ToDateTime(this.m_strRegisteredThroughGraceDate);
				// Both the machine's date and m_strPAWTodaysDate must be on or before the grace
				// date, and the grace date itself still counts. A later program date ends the
				// grace period even when the clock is earlier.
				return DateTime.Now.Date <= dateTime && Convert.ToDateTime(this.m_strPAWTodaysDate) <= dateTime;
			}
			catch (FormatException)
			{
				// If the grace date or the program date cannot be parsed, the company counts as
				// not registered.
				return false;
			}
		}

		private void LoadStateList()
		{
			// The list is rebuilt on every call. FE entries are skipped, and each state appears
			// once, in the order first found in the form list.
			this.comboBoxStateList.Items.Clear();
			foreach (AatrixFormFilter.AatrixForm aatrixForm in this.m_AatrixFormArrayList)
			{
				if (!aatrixForm.StateAbbrev.Equals("FE") && !this.comboBoxStateList.Items.Contains(aatrixForm.StateAbbrev))
				{
					this.comboBoxStateList.Items.Add(aatrixForm.StateAbbrev);
				}
			}
		}

		private void SetMarketingLinkNoPlan()
		{
			string str = "New tax forms need a current payroll plan. You can still open your saved forms: click Existing Form and click OK.\n\nIf you have bought a plan, click here to update your subscription.";
			this.linkLabelMarketingText.Text = str;
			this.linkLabelMarketingText.Links.Clear();
			// The link covers the 10 characters of "click here", located with IndexOf, and carries
			// SyncSubscription as its link data.
			this.linkLabelMarketingText.Links.Add(str.IndexOf("click here"), 10, "SyncSubscription");
		}

		private void SetMarketingLinkUnsubscribed()
		{
			string str = "Your payroll plan does not include the payroll tax forms subscription: only federal 1099 forms can be created.\n\nIf you have subscribed, click here to update your subscription.";
			this.linkLabelMarketingText.Text = str;
			this.linkLabelMarketingText.Links.Clear();
			// The link is laid out as in SetMarketingLinkNoPlan; only the message text differs.
			this.linkLabelMarketingText.Links.Add(str.IndexOf("click here"), 10, "SyncSubscription");
		}

		// decides the e-file state for a form launched by name, without showing the dialog;
		// false when the company may not create new forms
		internal bool DetermineE_FileState_NoDlg()
		{
			// Without the dialog, AatrixFormFilter_Load never runs. This method therefore creates
			// its own data interface and sets m_unMode outright instead of ORing it. When the
			// registration check fails, DetermineE_FileState is not called.
			this.m_DataInterface = new CPAWPayrollDataInterface(this.m_strPAWCompanyPath);
			this.m_unMode = (uint)AatrixFormFilter.ms_NORMAL;
			if (!this.CheckTaxRegistration())
			{
				return false;
			}
			this.DetermineE_FileState();
			return true;
		}
	}
}
