/*
 * Stands in for the accounting program's payroll data interface: answers from the company's
 * payroll settings, kept as Name=Value lines in payroll.txt in the company folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PRForms
{
    public class CPAWPayrollDataInterface
    {
        private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CPAWPayrollDataInterface(string companyPath)
        {
            string file = Path.Combine(companyPath ?? "", "payroll.txt");
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    m_Values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
        }

        private string Value(string name)
        {
            string value;
            return m_Values.TryGetValue(name, out value) ? value : null;
        }

        private bool Flag(string name)
        {
            return "true".Equals(Value(name), StringComparison.OrdinalIgnoreCase);
        }

        public void PRFormsHelp(int hwnd, int helpId)
        {
        }

        public void ShutdownDataInterface()
        {
        }

        public string GetEFileSubscriptionEndDate()
        {
            return Value("EFileSubscriptionEndDate") ?? "";
        }

        public bool GetCompanyData(AUF_PR_CompanyData data)
        {
            data.strEIN = Value("EIN");
            return data.strEIN != null;
        }

        public bool UseProdutionAtrixWebService()
        {
            return Flag("UseProductionWebService");
        }

        public bool GetbDataInterfaceDiagnosticMode()
        {
            return Flag("DiagnosticMode");
        }

        public bool GetLatestTaxRegistrationInfo(PR_TaxRegistrationInfo info)
        {
            if (Value("RegisteredForEFile") == null)
            {
                return false;
            }
            info.RegisteredForEFile = Flag("RegisteredForEFile");
            info.NumEINs = Convert.ToInt32(Value("NumEINs") ?? "0");
            info.TaxPackage = Convert.ToInt32(Value("TaxPackage") ?? "0");
            info.strCustID = Value("CustID");
            return true;
        }
    }
}
