/*
 * Data handed between the payroll tax-form selector, the accounting program's payroll data
 * interface and the form launcher.
 */
using System;
using System.Collections;

namespace PRForms
{
    // what the form launcher is given: the company, the chosen form, its filing period and the
    // e-file state
    public class AUF_PR_FilterInfo
    {
        public string strPAWAufPath;
        public string strPAWFormViewerPath;
        public string strPAWCompanyPath;
        public string strPAWCompanyGUID;
        public string strRegisteredThroughDate;
        public string strRegisteredThroughGraceDate;
        public string strPAWCommonFilesPath;
        public string strEIN;
        public bool bHasCurrentPlan;
        public string strFormName;
        public IntPtr pMainWindowHandle;
        public uint unMode;
        public uint unFederalOrState;
        public string strState;
        public string strFormType;
        public string strStartDate;
        public string strEndDate;
        public string strYear;
        public uint unPeriodQuarter;
        public uint unReportPeriod;
        public uint unDataBreakout;
        public int nSelectedEmployeeCount;
        public ArrayList pEmployeeRangeArray;
        public bool bW2AllEmployees;
        public int nNumOfEINs;
        public int nTaxPackage;
        public string strPackageExpirationDate;
        public bool bClientConnectedToWebService;
    }

    // the company's latest payroll tax registration (entitlement)
    public class PR_TaxRegistrationInfo
    {
        public int NumEINs;
        public int TaxPackage;
        public string strCustID;
        public bool RegisteredForEFile;
    }

    public class AUF_PR_CompanyData
    {
        public string strEIN;
    }
}
