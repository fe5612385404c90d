using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Common helper functions
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// Gets the company GUID from the identifier
        /// </summary>
        /// <param name="identifier">Identifier of the form GUID.path</param>
        /// <returns>GUID</returns>
        public static string GetCompanyGuidFromIdentifier(string identifier)
        {
            if (!identifier.Contains('.'))
            {
                return identifier;
            }
            return identifier.Split('.')[0];
        }

        /// <summary>
        /// Replaces the unsafe characters in the name passed in.
        /// <para>
        /// Used by the Backup, Data Sync plug in.
        /// </para>
        /// </summary>
        /// <param name="originalText">name to test</param>
        /// <returns>A url/path safe string</returns>
        public static string ReplaceUnsafeURLCharacters(string originalText)
        {
            return Regex.Replace(originalText, @"[\\\/<>#%{}|^~\[\]';:@=&\?()*+]+", "-");
        }


        /// <summary>
        /// Generates the data source identifier.
        /// </summary>
        /// <param name="companyGuid">The company GUID.</param>
        /// <param name="companyPath">The company path.</param>
        public static string GetDataSourceIdentifier(string companyGuid, string companyPath)
        {
            return string.Concat(companyGuid, ".", new DirectoryInfo(companyPath).Name);
        }

        /// <summary>
        /// Wrapper function to properly detect the datasource name
        /// </summary>
        public static DataSource GetDataSourceConfiguration(Config myConfig, Company company)
        {
            return myConfig.DataSources.FirstOrDefault(x => string.Compare(x.Identifier, CommonHelper.GetDataSourceIdentifier(company.CompanyIdentifier.Guid.ToString(), company.CompanyIdentifier.Path),true) == 0);
        }

        /// <summary>
        /// Helper to simply retrieve the config from the app service.
        /// </summary>
        public static Config GetConfiguration(DataSyncAppService appService)
        {
            return appService.GetConfig();
        }
    }
}
