using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PTPatchFileManager
{
	public class RTDFileParser
	{
		// Manifest file folder
		public Dictionary<string, string> DirectoryPathLookupTable { get; set; }
		// Determine RTD files to be used for RTP file generation
		public Dictionary<string, string> m_knownRTDFiles;
		// Directory where the packaged rtd files reside.
		public string RTDFilesContainingFolder { get; set; }
		// Output file – where the parsed out content for folder going to be written
		public string OutputFilePath { get; set; }
		// Generated work directory for tracking which folders are to be used in the 'code base'
		public string PathKeysFilePath { get; set; }
		// Which file names has been parsed out from the rtd file (list changes as parsing is done for each rtd)
		public HashSet<string> CurrentFileNamesForFolder { get; set; }
		// To keep track of the action which needs to occur for the file name (such as ADD, DELETE etc)
		public List<FileEntry> CurrentFileEntries { get; set; }
		// All the file entries (with action and file name)
		public List<FileEntry> OverAllFileEntries { get; set; }

		public const string LINE_SEPARATOR = "|--------|--------------|--------------|--------------|----------|---------|";
		public const string TABLE_BOTTOME_LINE = @" -------------------------------------------------------------------------- ";
		public const string EMPTY_LINE = "|        |              |              |              |          |         |";

		#region Public Methods
		public RTDFileParser(string rtdFilesContainingFolder, string outputFilePath, string pathKeysFilePath,
			Dictionary<string, string> directoryPathLookupTable)
		{
			this.RTDFilesContainingFolder = rtdFilesContainingFolder;
			this.OutputFilePath = outputFilePath;
			this.PathKeysFilePath = pathKeysFilePath;
			this.DirectoryPathLookupTable = directoryPathLookupTable;
			this.Init();
		}
		public void ParseRTDFiles()
		{
			string rtdFilePath = string.Empty;
			foreach (var knownFile in this.m_knownRTDFiles)
			{
				rtdFilePath = Path.Combine(RTDFilesContainingFolder, knownFile.Key);
				if (File.Exists(rtdFilePath))
				{
					this.ParseRTDFile(rtdFilePath);
					this.WriteToOutput(knownFile.Value);
				}
			}

			// Determine the folders to be included in the code base
			var contentPatchOutput = File.ReadAllLines(this.OutputFilePath);
			// This makes a hashet with unique folder names
			HashSet<string> pathList = new HashSet<string>();
			foreach (string entry in contentPatchOutput)
			{
				pathList.Add(entry.Split(new Char[] { ',' })[0]);
			}

			// Write out the folders to the folder with the file manifest generation feature
			StringBuilder builder = new StringBuilder();
			foreach (string entry in pathList)
			{
				builder.Append(entry).Append("\r\n");
			}
			File.WriteAllText(this.PathKeysFilePath, builder.ToString().TrimEnd());
		}

		private void WriteToOutput(string folderNameKey)
		{
			foreach (string file in this.CurrentFileNamesForFolder)
			{
				string full = this.FindFileInFolder(file, this.DirectoryPathLookupTable[folderNameKey]).ToUpper()
					.Replace(this.DirectoryPathLookupTable[folderNameKey].ToUpper(), "");
				full = full.TrimStart(new Char[] { '\\', Path.DirectorySeparatorChar });

				if (!string.IsNullOrEmpty(full))
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(folderNameKey);
					builder.Append(",");
					builder.Append(full);
					builder.Append("\r\n");
					File.AppendAllText(this.OutputFilePath, builder.ToString());
				}
			}

			this.CurrentFileEntries.ForEach(fileEntry => { fileEntry.FolderKey = folderNameKey; });
			this.OverAllFileEntries.AddRange(this.CurrentFileEntries);
		}

		public string FindFileInFolder(string fileName, string folderName)
		{
			string path = string.Empty;

			if (File.Exists(Path.Combine(folderName, fileName)))
			{
				path = Path.Combine(folderName, fileName);
			}
			else
			{
				DirectoryInfo dinfo = new DirectoryInfo(folderName);
				// Loop through each 'child' directory (one at a time) in the current directory and recursively checks for the file.
				foreach (var directory in dinfo.GetDirectories())
				{
					path = this.FindFileInFolder(fileName, directory.FullName);
					if (!string.IsNullOrEmpty(path))
					{
						break;
					}
				}
			}

			return path;
		}
		#endregion

		#region Private Methods
		private void Init()
		{
			this.m_knownRTDFiles = new Dictionary<string, string>()
			{
				{ "PTXA_ais.rtd", ManifestBuilder.AIS_PATH_KEY },
				{ "PTXA_d.rtd", ManifestBuilder.DATA_PATH_KEY },
				{ "PTXA_prodsvc.rtd", ManifestBuilder.PRODSVC_PATH_KEY },
				{ "PTXA.rtd", ManifestBuilder.PROGRAM_PATH_KEY },
				{ "PTXA_ptchm.rtd", ManifestBuilder.PTCHM_PATH_KEY },
				{ "PTXA_ptt.rtd", ManifestBuilder.PTTODAY_PATH_KEY },
				{ "PTXA_pvsw.rtd", ManifestBuilder.PVSW_PATH_KEY },
				{ "PTXA_hlp.rtd", ManifestBuilder.HELP_PATH_KEY },
				{ "PTXA_doc.rtd", ManifestBuilder.DOC_PATH_KEY }
			};

			this.CurrentFileNamesForFolder = new HashSet<string>();
			this.CurrentFileEntries = new List<FileEntry>();
			this.OverAllFileEntries = new List<FileEntry>();
		}

		private void ParseRTDFile(string rtdFileFullPath)
		{
			this.CurrentFileNamesForFolder.Clear();
			this.CurrentFileEntries.Clear();

			IEnumerable<string> rtdInformation =
				File.ReadAllLines(rtdFileFullPath)
					.Where((line, index) => index >= 34 && line != LINE_SEPARATOR && line != TABLE_BOTTOME_LINE &&
											line != EMPTY_LINE && !string.IsNullOrEmpty(line.Trim()));

			List<TableEntry> allEntries = new List<TableEntry>();
			// de-couple one line at a time, and deal with the dirty data
			foreach (string fileInformation in rtdInformation)
			{
				// Remove the first '|'
				// Split out the file/key information ([a-z,A-Z] with working files and folder eg: 'STDAPV4.dll'
				IEnumerable<string> lineInformation =
					fileInformation.Remove(0, 1).Split(new Char[] { '|' }).Select(element => element.Trim())
						.Where((element, index) => index <= 1);

				var fileInfoList = lineInformation.ToList<string>();
				if (!string.IsNullOrEmpty(fileInfoList[1]))
				{
					allEntries.Add(new TableEntry { Action = fileInfoList[0], EntryName = fileInfoList[1] });
				}
			}

			string action = string.Empty;
			for (int index = 0; index < allEntries.Count; )
			{
				if (!string.IsNullOrEmpty(allEntries[index].Action.Trim()))
				{
					action = allEntries[index].Action.Trim();
				}

				string compoundEntryName = allEntries[index].EntryName.Replace("..." ,"");

				for (++index; index < allEntries.Count && string.IsNullOrEmpty(allEntries[index].Action.Trim()); index++)
				{
					compoundEntryName += allEntries[index].EntryName.Replace("...", "");	
				}
				this.CurrentFileEntries.Add(new FileEntry { Action = action, FileName = compoundEntryName });
				this.CurrentFileNamesForFolder.Add(compoundEntryName);
			}
		}
		#endregion
	}
	internal class TableEntry
	{
		public string Action { get; set; }
		public string EntryName { get; set; }
	}

	public class FileEntry
	{
		public string Action { get; set; }
		public string FileName { get; set; }
		public string FolderKey { get; set; }
	}
}
