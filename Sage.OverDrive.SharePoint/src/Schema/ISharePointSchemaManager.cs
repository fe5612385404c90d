using System;
using System.Threading.Tasks;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.SharePoint.Client;

namespace Sage.OverDrive.SharePoint.Schema
{
    /// <summary>
    /// Ensures the SharePoint list for an object schema is present.
    /// </summary>
    internal interface ISharePointSchemaManager
    {
        /// <summary>
        /// Ensures the list built from <paramref name="schema"/> exists with its fields, and returns how it was ensured with the list.
        /// </summary>
        Task<Tuple<UpsertListResult, List>> UpsertList(MicrosoftApiToken microsoftApiToken, DataSyncPushMode pushMode, ObjectSchema schema);
    }
}
