/*
 * Runs group administration and mail for one dataset through the Graph Excel client. Each method
 * fetches a token for the dataset from the adapter and builds a new client for that call, so
 * nothing is kept between calls apart from the adapter and dataset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.Office365;

namespace Sage.Data.Exchange.GraphExcelAPI
{
    /// <summary>
    /// Manages the dataset's group (its machine link and global identifier) and sends mail as the signed-in user
    /// </summary>
    internal class ExcelGroupContext : IConnectivityManagementContext, IEmailNotificationContext
    {
        private readonly ExcelConnectivityAdapter _adapter;
        private readonly IDataset _dataset;

        public ExcelGroupContext(ExcelConnectivityAdapter adapter, IDataset dataset)
        {
            _adapter = adapter;
            _dataset = dataset;
        }

        public async Task LinkToThisMachine()
        {
            var token = await _adapter.GetToken(_dataset);
            // The group is found by the dataset's current global identifier and linked to this
            // install's id.
            await ExcelConnectivityAdapter.CreateExcelClient().LinkGroupToInstallAsync(token, _dataset.GetGlobalIdentifier(), _dataset.GetInstallId());
        }

        public async Task UpdateGlobalIdentifier(string newGlobalIdentifier)
        {
            var token = await _adapter.GetToken(_dataset);
            // The dataset's current identifier is passed as the one to replace, followed by its
            // new value.
            await ExcelConnectivityAdapter.CreateExcelClient().UpdateGroupGlobalIdentifierAsync(token, _dataset.GetGlobalIdentifier(), newGlobalIdentifier);
        }

        public async Task SendNotification(IEnumerable<string> to, IEnumerable<string> cc, string subject, string body)
        {
            var token = await _adapter.GetToken(_dataset);
            await ExcelConnectivityAdapter.CreateExcelClient().SendMailAsync(token, subject, body, to, cc);
        }
    }
}
