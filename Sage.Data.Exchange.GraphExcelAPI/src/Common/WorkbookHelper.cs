/*
 * Builds a workbook file name by joining the resource name, the security category's suffix (the
 * default category's when null) and the Excel extension, in that order.
 */
using Sage.Data.Exchange.Model;
using System.Security.Cryptography;

namespace Sage.Data.Exchange.GraphExcelAPI.Common
{
    public static class WorkbookHelper
    {


        public static string GetFilename(string resourceName, SecurityCategory securityCategory)
        {
            
            return string.Format("{0}{1}{2}", 
                resourceName, 
                GetSuffix(securityCategory), 
                OverDriveSchema.excelExtension);
        }

        private static string GetSuffix(SecurityCategory securityCategory)
        {
            if (securityCategory == null) { return SecurityCategory.Default.Suffix; }
            else { return securityCategory.Suffix; }
        }
    }
}
