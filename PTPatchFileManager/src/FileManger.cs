using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace PTPatchFileManager
{
	public class FileManger
	{
		#region Public Methods
		/// <summary>
		/// Uses the full path to a manifest file for checking the checksums on all the files
		/// </summary>
		/// <param name="manifestFileName">Full path and file name of the manifest file</param>
		/// <param name="directoryKey">This is how the manifest is matched to applicable files</param>
		/// <param name="directoryPath">This is the full path to the directory containing the files to be checked</param>
		/// <returns>A pipe("|") separated list of the files which do not match the expected checksum</returns>
		public string VerifyManifestChecksums(string manifestFileName, string directoryKey, string directoryPath)
		{
			manifestFileName = this.Cleanup(manifestFileName);
			directoryKey = this.Cleanup(directoryKey);
			directoryPath = this.Cleanup(directoryPath);

			StringBuilder badFiles = new StringBuilder();

			// Open the manifest file:
			XmlSerializer ser = new XmlSerializer(typeof(Manifest));
			Manifest localManifest;
			using (StreamReader reader = new StreamReader(manifestFileName))
			{
				localManifest = (Manifest)ser.Deserialize(reader);
			}

			// Find all the files which do not match their expected checksum
			var filesNotMatchingExpected = (localManifest.File ?? new ManifestFile[0]).Where(file => String.Compare(file.DirectoryKey, directoryKey) == 0)
				.Where(file => !this.VerifyChecksum(Path.Combine(directoryPath, file.FileName), file.Checksum));

			// Create the string of file names which did not match the expected
			if (filesNotMatchingExpected != null)
			{
				foreach (ManifestFile entry in filesNotMatchingExpected)
				{
					badFiles.Append(Path.Combine(directoryPath, entry.FileName));
					badFiles.Append("|");
				}
			}

			return badFiles.ToString();
		}

		/// <summary>
		/// Gets the checksum for a file and compare that checksum to the checksum passed in
		/// </summary>
		/// <param name="fileName">The file to compare</param>
		/// <param name="expectedChecksum">The checksum of the file</param>
		/// <returns>true if the checksums match</returns>
		public bool VerifyChecksum(string fileName, string expectedChecksum)
		{
			expectedChecksum = this.Cleanup(expectedChecksum);
			return File.Exists(this.Cleanup(fileName)) && String.Compare(this.GetFileChecksum(fileName), expectedChecksum) == 0;
		}

		/// <summary>
		/// Gets the current checksum of a file
		/// </summary>
		/// <param name="fileName">The file to get the checksum for</param>
		/// <returns>A string containing the checksum</returns>
		public string GetFileChecksum(string fileName)
		{
			fileName = this.Cleanup(fileName);

			return this.CalculateChecksum(fileName);
		}

		/// <summary>
		/// Determines whether or not the file is locked for writting
		/// </summary>
		/// <param name="fileName">Full path and file name of the file to check</param>
		/// <returns>True if file is locked for writing</returns>
		public bool FileIsLocked(string fileName)
		{
			fileName = this.Cleanup(fileName);

			return this.IsFileLocked(fileName);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Determines whether or not the file is locked for writting
		/// </summary>
		/// <param name="fileName">Full path and file name of the file to check</param>
		/// <returns>True if file is locked for writing</returns>
		private bool IsFileLocked(string fileName)
		{
			try
			{
				if (File.Exists(fileName))
				{
					using (FileStream stream = new FileStream(fileName,
							FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
					{
						// Not locked
					}
				}
			}
			catch (IOException)
			{
				return true;
			}

			// Not locked
			return false;
		}

		/// <summary>
		/// Calculates the current checksum for a file
		/// </summary>
		/// <param name="fileName">The complete file name</param>
		/// <returns>A string containing the checksum</returns>
		private string CalculateChecksum(string fileName)
		{
			Byte[] hash = null;
			// Open file for reading         
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				// ComputeHash - returns byte array  
				SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
				hash = sha.ComputeHash(fileStream);
			}

			return this.GetChecksumInStringFormat(hash);
		}

		/// <summary>
		/// Gets the checksum as a string
		/// </summary>
		/// <param name="bytes">Hash checksum</param>
		/// <returns>a string of the checksum</returns>
		private string GetChecksumInStringFormat(byte[] bytes)
		{
			// Loop through each byte of the hashed data and format each one as a hexadecimal string.
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
			{
				sb.Append(b.ToString("x2"));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Trims excess spaces from the string
		/// </summary>
		/// <param name="fileName">The string to Cleanup</param>
		/// <returns>a cleaned up string</returns>
		private string Cleanup(string fileName)
		{
			return fileName.Trim();
		}
		#endregion
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
	public class Manifest
	{

		private ManifestFile[] fileField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("File")]
		public ManifestFile[] File
		{
			get
			{
				return this.fileField;
			}
			set
			{
				this.fileField = value;
			}
		}
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class ManifestFile
	{

		private string fileNameField;

		private string directoryKeyField;

		private string checksumField;

		/// <remarks/>
		public string FileName
		{
			get
			{
				return this.fileNameField;
			}
			set
			{
				this.fileNameField = value;
			}
		}

		/// <remarks/>
		public string DirectoryKey
		{
			get
			{
				return this.directoryKeyField;
			}
			set
			{
				this.directoryKeyField = value;
			}
		}

		/// <remarks/>
		public string Checksum
		{
			get
			{
				return this.checksumField;
			}
			set
			{
				this.checksumField = value;
			}
		}
	}
}
