using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Sage.Data.Exchange.GraphExcelAPI.Model
{
    /// <summary>
    /// Files of a OneDrive drive.
    /// </summary>
    public interface IOneDriveClient
    {
        /// <summary>
        /// Deletes a file; a file that does not exist is left as it is.
        /// </summary>
        Task DeleteItemAsync(SecureString token, IDriveIdentifier drive, ItemIdentifier item);

        /// <summary>
        /// Writes a file, replacing any existing content.
        /// </summary>
        Task<DriveItem> UploadAsync(SecureString token, IDriveIdentifier drive, ItemIdentifier item, byte[] content);

        /// <summary>
        /// Reads a file; null when it does not exist.
        /// </summary>
        Task<byte[]> GetContentAsync(SecureString token, IDriveIdentifier drive, ItemIdentifier item);

        /// <summary>
        /// Lists a folder (a path below the drive root); null when it does not exist.
        /// </summary>
        Task<IEnumerable<DriveItem>> GetChildrenAsync(SecureString token, IDriveIdentifier drive, string folder);
    }

    public interface IDriveIdentifier
    {
        /// <summary>
        /// The drive's path below the Graph version root, e.g. "groups/{id}/drive".
        /// </summary>
        string DrivePath { get; }
    }

    /// <summary>
    /// The document library of a group.
    /// </summary>
    public class GroupDriveIdentifier : IDriveIdentifier
    {
        public GroupDriveIdentifier(string rawGroupId)
        {
            GroupId = rawGroupId;
        }

        public string GroupId { get; }

        public string DrivePath => "groups/" + GroupId + "/drive";
    }

    /// <summary>
    /// A file given by its folder path (relative to the drive root) and name.
    /// </summary>
    public class ItemIdentifier
    {
        public ItemIdentifier(string folder, string fileName)
        {
            Folder = folder;
            FileName = fileName;
        }

        public string Folder { get; }

        public string FileName { get; }

        public string Path => string.Join("/", new[] { Folder, FileName }.Where(part => !string.IsNullOrEmpty(part)));
    }

    /// <summary>
    /// A file or folder of a drive.
    /// </summary>
    public class DriveItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// Set for a folder.
        /// </summary>
        [JsonProperty("folder")]
        public object Folder { get; set; }

        /// <summary>
        /// Set for a file.
        /// </summary>
        [JsonProperty("file")]
        public object File { get; set; }
    }
}
