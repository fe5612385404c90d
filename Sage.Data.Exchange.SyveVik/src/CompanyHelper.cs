using System;
using System.Linq;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Opens the company of a dataset.
    /// </summary>
    internal static class CompanyHelper
    {
        /// <summary>
        /// Opens the company whose data source identifier is the dataset's; throws when the session does not list it or cannot open it.
        /// </summary>
        public static Company OpenCompany(DataSyncAppService appService, IDataset dataset)
        {
            CompanyIdentifier companyIdentifier = appService.Session.CompanyList().FirstOrDefault(c =>
                string.Compare(CommonHelper.GetDataSourceIdentifier(c.Guid.ToString(), c.Path), dataset.Identifier, true) == 0)
                ?? throw new InvalidOperationException("The company " + dataset.Name + " was not found.");
            return appService.Session.Open(companyIdentifier, true);
        }
    }
}
