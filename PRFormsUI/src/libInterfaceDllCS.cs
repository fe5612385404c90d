/*
 * Receives payroll company settings from the host as a SigRdyFormData value, copies them into an
 * AUF_PR_FilterInfo and an AatrixFormFilter, and hands the filled AUF_PR_FilterInfo to
 * LaunchPad_Aatrix.LaunchAatrix. For ordinary companies the launcher's update check runs first,
 * and when it reports nothing the method returns 0 without showing anything. A non-empty FormName
 * skips the dialog and lets the filter work out its state silently; otherwise the user picks the
 * form in the filter dialog. The launcher's return value becomes the method's result, and every
 * path that skips the launch returns 0.
 */
using PRForms;
using PRFormsExporter;
using PRFormsUI;
using System;
using System.Windows.Forms;

namespace PRFormsUI
{
    // defines a structure that receive data from mfc
    public struct SigRdyFormData
    {
        public string PAWCompanyGUID;

        /// <summary>
        /// Also given to the filter dialog as its company data path, next to its separate company
        /// path field.
        /// </summary>
        public string AUFCompanyPath;

        public string ProgramPath;

        public string PAWCompanyPath;

        public string RegisteredThroughDate;

        public string RegisteredThroughGraceDate;

        public string PAWEndFirstFiscalYrDate;

        public string PAWBeginFirstFiscalYrDate;

        public string PAWEndSecondFiscalYrDate;

        public string PAWBeginSecondFiscalYrDate;

        public string PAWEndPayrollYrDate;

        public string PAWBeginPayrollYrDate;

        public string PAWCurrentFiscalPeriodFrom;

        public string PAWCurrentFiscalPeriodTo;

        public string PAWTodaysDate;

        public string DefaultPRState;

        /// <summary>
        /// When true, the update check in DllCallForCSharpLaunchAatrix is skipped and the method
        /// goes straight on to form selection.
        /// </summary>
        public bool SampleCompany;

        public string strEIN;

        /// <summary>
        /// Copied into both the form viewer path, which the update check receives, and the common
        /// files path of the filter info.
        /// </summary>
        public string CommonFilesPath;

        /// <summary>
        /// When true, the update check is skipped, just as for a sample company.
        /// </summary>
        public bool EducationalVersion;

        public bool TrialVersion;

        public bool TrailQuantum;

        public bool bHasCurrentPlan;

        public string bBusinessCareLevel;

        /// <summary>
        /// Null or empty brings up the filter dialog; any other value names the form and runs the
        /// selection without a dialog.
        /// </summary>
        public string FormName;
    }

    static partial class libInterfaceDllCS
    {
        // this is the function that is exported and called from mfc
        internal static int DllCallForCSharpLaunchAatrix(SigRdyFormData PrFormData)
        {
            // The launcher and filter info are disposed on the no-update early return; the dialog
            // is disposed on the cancel path and after the launch step.
            AatrixFormFilter FormFilterDialog = null;
            PRFormsExporter.LaunchPad_Aatrix lauchAatrixDLL = null;
            AUF_PR_FilterInfo AUF_passed_Info = null;

            Console.WriteLine("inside DllCallForCSharpLaunchAatrix() !");
            // Starts at 0 and stays 0 on every path that returns before a launch; only
            // LaunchAatrix can set another value.
            int shouldRetry = 0;
            lauchAatrixDLL = new PRFormsExporter.LaunchPad_Aatrix();
            AUF_passed_Info = new AUF_PR_FilterInfo();


            // Only paths, licence dates, the EIN and the plan flag go in now; the form selection
            // fields are filled later from the dialog or its silent state.
            AUF_passed_Info.strPAWAufPath = (PrFormData.AUFCompanyPath);
            AUF_passed_Info.strPAWFormViewerPath = (PrFormData.CommonFilesPath);
            AUF_passed_Info.strPAWCompanyPath = (PrFormData.PAWCompanyPath);
            AUF_passed_Info.strPAWCompanyGUID = (PrFormData.PAWCompanyGUID);

            AUF_passed_Info.strRegisteredThroughDate = (PrFormData.RegisteredThroughDate);
            AUF_passed_Info.strRegisteredThroughGraceDate = (PrFormData.RegisteredThroughGraceDate);
            AUF_passed_Info.strPAWCommonFilesPath = (PrFormData.CommonFilesPath);
            AUF_passed_Info.strEIN = (PrFormData.strEIN);
            AUF_passed_Info.bHasCurrentPlan = PrFormData.bHasCurrentPlan;



            // Because of short-circuit evaluation, CheckForAatrixUpdates runs only for a company
            // that is neither a sample nor educational; with SampleCompany true the condition is
            // false at once, so the form selection follows without any update check.
            if (lauchAatrixDLL != null &&
                !PrFormData.SampleCompany &&
                !PrFormData.EducationalVersion &&
                !lauchAatrixDLL.CheckForAatrixUpdates(AUF_passed_Info.strPAWFormViewerPath))
            {
                // no updates, nothing to do
                (lauchAatrixDLL as IDisposable)?.Dispose();
                (AUF_passed_Info as IDisposable)?.Dispose();
                return shouldRetry;
            }

            System.Windows.Forms.DialogResult DLResult = DialogResult.None;
            FormFilterDialog = new AatrixFormFilter();

            // The dialog also receives the fiscal-year, payroll-year and period dates and the
            // licence flags, which the filter info above did not receive.
            FormFilterDialog.VendorLogin = "Sage 50";
            FormFilterDialog.m_AUFCompanyPath = PrFormData.AUFCompanyPath;
            FormFilterDialog.m_ProgramPath = PrFormData.ProgramPath;
            FormFilterDialog.m_strPAWCompanyPath = PrFormData.PAWCompanyPath;
            // The company data path comes from AUFCompanyPath, not from PAWCompanyPath.
            FormFilterDialog.m_strPAWCompanyDataPath = PrFormData.AUFCompanyPath;
            FormFilterDialog.m_strPAWCommonFilesPath = PrFormData.CommonFilesPath;
            FormFilterDialog.m_strRegisteredThroughDate = PrFormData.RegisteredThroughDate;
            FormFilterDialog.m_strRegisteredThroughGraceDate = PrFormData.RegisteredThroughGraceDate;
            FormFilterDialog.m_strPAWEndFirstFiscalYrDate = PrFormData.PAWEndFirstFiscalYrDate;
            FormFilterDialog.m_strPAWBeginFirstFiscalYrDate = PrFormData.PAWBeginFirstFiscalYrDate;
            FormFilterDialog.m_strPAWEndSecondFiscalYrDate = PrFormData.PAWEndSecondFiscalYrDate;
            FormFilterDialog.m_strPAWBeginSecondFiscalYrDate = PrFormData.PAWBeginSecondFiscalYrDate;
            FormFilterDialog.m_strPAWEndPayrollYrDate = PrFormData.PAWEndPayrollYrDate;
            FormFilterDialog.m_strPAWBeginPayrollYrDate = PrFormData.PAWBeginPayrollYrDate;
            FormFilterDialog.m_strPAWCurrentFiscalPeriodFrom = PrFormData.PAWCurrentFiscalPeriodFrom;
            FormFilterDialog.m_strPAWCurrentFiscalPeriodTo = PrFormData.PAWCurrentFiscalPeriodTo;
            FormFilterDialog.m_strPAWTodaysDate = PrFormData.PAWTodaysDate;
            FormFilterDialog.m_strDefaultPRState = PrFormData.DefaultPRState;
            FormFilterDialog.m_bSampleCompany = PrFormData.SampleCompany;
            FormFilterDialog.m_bEducationalVersion = PrFormData.EducationalVersion;
            FormFilterDialog.m_bTrialVersion = PrFormData.TrialVersion;
            FormFilterDialog.m_bTrailQuantum = PrFormData.TrailQuantum;
            FormFilterDialog.m_bBusinessCareLevel = PrFormData.bBusinessCareLevel;
            FormFilterDialog.m_bHasCurrentPlan = PrFormData.bHasCurrentPlan;


            if (!string.IsNullOrEmpty(PrFormData.FormName))
            {
                // The form name comes from the caller here rather than the dialog, and state,
                // year, period and employee selection fields stay unset.
                AUF_passed_Info.strFormName = PrFormData.FormName;
                AUF_passed_Info.pMainWindowHandle = CWnd.GetSafeHwnd(AfxGetMainWnd());

                // DetermineE_FileState_NoDlg decides without user input whether to go on; on true
                // the mode and package details are read back from the dialog's fields.
                if (FormFilterDialog.DetermineE_FileState_NoDlg())
                {
                    AUF_passed_Info.unMode = FormFilterDialog.m_unMode;
                    // The date range runs from the start of the first fiscal year to the end of
                    // the second, not a range the user chose.
                    AUF_passed_Info.strStartDate = PrFormData.PAWBeginFirstFiscalYrDate;
                    AUF_passed_Info.strEndDate = PrFormData.PAWEndSecondFiscalYrDate;
                    AUF_passed_Info.nNumOfEINs = FormFilterDialog.m_nNumOfEINs;
                    AUF_passed_Info.nTaxPackage = FormFilterDialog.m_nTaxPackage;
                    AUF_passed_Info.strPackageExpirationDate = FormFilterDialog.m_strPackageExpirationDate;
                    AUF_passed_Info.bClientConnectedToWebService = FormFilterDialog.m_bClientConnectedToWebService;
                }
                else
                {
                    // Clearing the launcher makes the final launch check fail, so the method
                    // returns 0 without calling LaunchAatrix.
                    lauchAatrixDLL = null;
                    shouldRetry = 0;
                }
            }
            else // filter dialog 
            {
                // Shown modally; the selection fields below are read only after the user confirms
                // with OK.
                DLResult = FormFilterDialog.ShowDialog();
                if (DLResult == System.Windows.Forms.DialogResult.OK)
                {
                    AUF_passed_Info.unMode = FormFilterDialog.m_unMode;
                    AUF_passed_Info.unFederalOrState = FormFilterDialog.m_unFederalOrState;
                    AUF_passed_Info.strFormName = FormFilterDialog.m_strFormName;
                    AUF_passed_Info.strState = FormFilterDialog.m_strState;

                    AUF_passed_Info.strFormType = FormFilterDialog.m_strFormType;
                    AUF_passed_Info.strStartDate = FormFilterDialog.m_strStartDate;
                    AUF_passed_Info.strEndDate = FormFilterDialog.m_strEndDate;
                    AUF_passed_Info.strYear = FormFilterDialog.m_strYear;
                    AUF_passed_Info.unPeriodQuarter = FormFilterDialog.m_unPeriodQuarter;
                    AUF_passed_Info.unReportPeriod = FormFilterDialog.m_unReportPeriod;
                    AUF_passed_Info.unDataBreakout = FormFilterDialog.m_unDataBreakout;
                    AUF_passed_Info.nSelectedEmployeeCount = FormFilterDialog.m_nSelectedEmployeeCount;
                    // Employee selection is passed on as the selected count, the range list and
                    // the all-employees flag.
                    AUF_passed_Info.pEmployeeRangeArray = FormFilterDialog.m_EmpRangeList;
                    AUF_passed_Info.bW2AllEmployees = FormFilterDialog.m_bAllEmpSelected;
                    AUF_passed_Info.pMainWindowHandle = CWnd.GetSafeHwnd(AfxGetMainWnd());
                    AUF_passed_Info.nNumOfEINs = FormFilterDialog.m_nNumOfEINs;
                    AUF_passed_Info.nTaxPackage = FormFilterDialog.m_nTaxPackage;
                    AUF_passed_Info.strPackageExpirationDate = FormFilterDialog.m_strPackageExpirationDate;
                    AUF_passed_Info.bClientConnectedToWebService = FormFilterDialog.m_bClientConnectedToWebService;
                }
                else
                {
                    // Any result other than OK, such as Cancel, ends here with 0 and no launch.
                    FormFilterDialog?.Dispose();
                    shouldRetry = 0;
                    return shouldRetry;
                }
            }



            if (lauchAatrixDLL != null)
            {
                // The mode goes in both as the int argument and inside the filter info; whatever
                // LaunchAatrix returns is the method's result.
                shouldRetry = lauchAatrixDLL.LaunchAatrix((int)AUF_passed_Info.unMode, AUF_passed_Info);
            }

            // Reached on both the silent and dialog paths, whether or not the launch ran.
            FormFilterDialog?.Dispose();
            return shouldRetry;
        }
    }
}
