/*
 * Gives the framework file access to one dataset's group drive, with each path resolved under the
 * base path given at construction. Every public method first calls Connect, which on first use
 * fetches a token, resolves the group id and builds a drive client, then keeps the drive and
 * client for later calls on the same instance. GetChildren maps drive items into FileElement
 * values, and an item counts as a folder when its Folder data is present.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sage.Data.Exchange.GraphExcelAPI.Model;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.GraphExcelAPI
{
    /// <summary>
    /// Lists, reads and writes files of the group drive below a base path
    /// </summary>
    internal class ExcelFileOperationContext : IFileOperationContext
    {
        private readonly ExcelConnectivityAdapter _adapter;
        private readonly IDataset _dataset;
        private readonly string _basePath;
        private IOneDriveClient _client;
        private IDriveIdentifier _drive;

        public ExcelFileOperationContext(ExcelConnectivityAdapter adapter, IDataset dataset, string basePath)
        {
            _adapter = adapter;
            _dataset = dataset;
            _basePath = basePath;
        }

        public async Task<IList<IFileElement>> GetChildren(string storeFilePath)
        {
            await Connect();
            // A null listing becomes an empty list rather than an error.
            var items = await _client.GetChildrenAsync(null, _drive, GetPath(storeFilePath)) ?? Enumerable.Empty<DriveItem>();
            return items.Select(i => (IFileElement)new FileElement { Name = i.Name, Size = i.Size, IsFolder = i.Folder != null }).ToList();
        }

        public async Task<byte[]> GetFile(string storeFilePath, string storeFileName)
        {
            await Connect();
            return await _client.GetContentAsync(null, _drive, new ItemIdentifier(GetPath(storeFilePath), storeFileName));
        }

        public async Task UploadFile(string localFilePath, string storeFilePath)
        {
            await Connect();
            // Here storeFilePath goes where the readers pass a file name, with the base path as
            // its parent; the whole local file is read into memory before upload.
            await _client.UploadAsync(null, _drive, new ItemIdentifier(_basePath, storeFilePath), File.ReadAllBytes(localFilePath));
        }

        private async Task Connect()
        {
            // A null client marks the first call; the drive is assigned before the client, so once
            // _client is set _drive is set too.
            if (_client == null)
            {
                var token = await _adapter.GetToken(_dataset);
                _drive = new GroupDriveIdentifier(await _adapter.GetGroupId(token, _dataset));
                _client = ExcelConnectivityAdapter.CreateDriveClient(token);
            }
        }

        private string GetPath(string storeFilePath)
        {
            // Joins the base path and the store path through ItemIdentifier and keeps only the
            // resulting Path.
            return new ItemIdentifier(_basePath, storeFilePath).Path;
        }
    }

    /// <summary>
    /// A file or folder of the group drive
    /// </summary>
    public class FileElement : IFileElement
    {
        public string Name { get; set; }

        public long Size { get; set; }

        public bool IsFolder { get; set; }
    }
}
