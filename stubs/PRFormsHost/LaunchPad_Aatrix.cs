/*
 * Stands in for the Aatrix form launcher: in place of starting the form viewer it keeps and prints
 * what it was handed.
 */
using System;
using System.IO;
using PRForms;

namespace PRFormsExporter
{
    public class LaunchPad_Aatrix
    {
        // the filter info of the last launch
        public static AUF_PR_FilterInfo LastLaunched { get; set; }

        // false when there is no form viewer to update or start
        public bool CheckForAatrixUpdates(string formViewerPath)
        {
            return Directory.Exists(formViewerPath);
        }

        public int LaunchAatrix(int mode, AUF_PR_FilterInfo info)
        {
            LastLaunched = info;
            Console.WriteLine("LaunchAatrix mode={0} form={1} state={2} type={3} {4}-{5} year={6} period={7}",
                mode, info.strFormName, info.strState, info.strFormType, info.strStartDate, info.strEndDate, info.strYear, info.unPeriodQuarter);
            return 0;
        }
    }
}
