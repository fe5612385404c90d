/*
 * Builds the list of patch files and the file manifest for a working folder tree. Init sets the
 * root paths and maps each folder key to a subfolder of WorkingPath. ParseRTDFiles writes
 * "KEY,relative path" lines from the RTD files and then appends the forced files. CreateManifest
 * hashes every listed file that exists, serializes a Manifest to ManifestFilePath and then
 * rewrites the list file. The calls must come in that order on one instance: CreateManifest needs
 * the lookup table from Init and the parser that ParseRTDFiles stores in m_parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PTPatchFileManager
{
	public class ManifestBuilder
	{
		#region File Related Constants
		/// <summary>
		/// These file names are combined with the patch_improvement folder in
		/// BuildPathsAndLookupTable; ForcedFileProcessor also reads FORCED_FILE_LIST_FILE_NAME from
		/// that folder.
		/// </summary>
		public const string RTD_PARSING_OUTPUT_FILE_NAME = "RTPatchFileList.txt";
		public const string RTD_PATH_KEY_FILE_NAME = "PathKeyList.txt";
		public const string FILE_MANIFEST_NAME = "FileManifest.xml";
		public const string FORCED_FILE_LIST_FILE_NAME = "ForcedFileList.txt";
		#endregion

		#region File Path Key Related Constants
		//NOTE: These Constants match up with those used by the Parser
		public static readonly string PROGRAM_PATH_KEY = "PROGRAM_PATH";
		/// <summary>
		/// Each key is a key of m_directoryPathLookupTable and the first comma-separated field of
		/// every line in the RTD parsing output.
		/// </summary>
		public static readonly string DATA_PATH_KEY = "DATA_PATH";
		public static readonly string PTTODAY_PATH_KEY = "PTTODAY_PATH";
		public static readonly string PTCHM_PATH_KEY = "PTCHM_PATH";
		public static readonly string HELP_PATH_KEY = "HELP_PATH";
		public static readonly string DOC_PATH_KEY = "DOC_PATH";
		public static readonly string PRODSVC_PATH_KEY = "PRODSVC_PATH";
		public static readonly string FRMV_PATH_KEY = "FRMV_PATH";
		public static readonly string AIS_PATH_KEY = "AIS_PATH";
		public static readonly string PVSW_PATH_KEY = "PVSW_PATH";
		#endregion

		#region Private Constants
		private readonly string DEFAULT_RTD_FILE_PATH = string.Empty;
		private readonly string DEFAULT_SOURCE_CODE_PATH = @"c:\src\paw\mainline";
		private readonly string DEFAULT_WORKING_PATH = @"c:\PatchVMShare\_patches\working\PTXA";
		private readonly string DEFAULT_FORCEDFILES_PATH = @"c:\PatchVMShare\_patches\ForcedFiles";
		/// <summary>
		/// Relative to SourceCodePath; the path keys file, the manifest, the forced file list and
		/// the parsing output all sit in this folder.
		/// </summary>
		private const string PATCH_IMPROVEMENT_SUBFOLDER = @"install\SR Updates Installshield\patch_improvement";
		#endregion

		#region Private Members
		/// <summary>
		/// Maps a folder key to its directory under WorkingPath; looking up a key that is not in
		/// the table throws KeyNotFoundException.
		/// </summary>
		private Dictionary<string, string> m_directoryPathLookupTable;
		/// <summary>
		/// Set only by ParseRTDFiles; RemoveEntriesFromRTDFileList reads its OverAllFileEntries.
		/// </summary>
		private RTDFileParser m_parser;
		#endregion

		#region Public Properties
		/// <summary>
		/// Init overwrites this through BuildPathsAndLookupTable, so a value set before Init is
		/// lost.
		/// </summary>
		public string OutputPathForRTDParsing { get; set; }
		public string RTDFileFolderPath { get; set; }
		private string SourceCodePath { get; set; }
		private string WorkingPath { get; set; }
		private string PathKeysFile { get; set; }
		// Batch file list
		private string ForcedFileList { get; set; }
		// Root Path of files to be used during patching
		private string ForcedFilesPath { get; set; }
		// output file:
		public string ManifestFilePath { get; set; }
		#endregion

		#region Public Methods
		public void Init()
		{
			// Uses the fixed default folders.
			this.Init(DEFAULT_RTD_FILE_PATH, DEFAULT_SOURCE_CODE_PATH, DEFAULT_WORKING_PATH, DEFAULT_FORCEDFILES_PATH);
		}

		public void Init(string rtdFileFolderPath, string sourceCodePath, string workingPath, string forcedFilePath)
		{
			this.RTDFileFolderPath = rtdFileFolderPath;
			this.SourceCodePath = sourceCodePath;
			this.WorkingPath = workingPath;
			this.ForcedFilesPath = forcedFilePath;

			// Must run after the four properties above are set, because every derived path is
			// combined from WorkingPath or SourceCodePath.
			this.BuildPathsAndLookupTable();
		}

		public void ParseRTDFiles()
		{
			// The parser appends to this file, so lines from an earlier run would otherwise stay
			// in the output.
			if (File.Exists(this.OutputPathForRTDParsing))
			{
				File.Delete(this.OutputPathForRTDParsing);
			}

			this.m_parser =
				new RTDFileParser(this.RTDFileFolderPath, this.OutputPathForRTDParsing, this.PathKeysFile, this.m_directoryPathLookupTable);
			this.m_parser.ParseRTDFiles();

			// Get the files from the ForcedFileList directory and add them (forced add) to the RTP file.
			ForcedFileProcessor.AppendForcedFilesToParseFile(this.OutputPathForRTDParsing, this.ForcedFileList, this.ForcedFilesPath);
		}

		public void CreateManifest()
		{
			FileManger fileManager = new FileManger();
			// Each line is "KEY,relativePath"; the forced file lines appended in ParseRTDFiles are
			// read here as well.
			var filesToAdd = File.ReadAllLines(this.OutputPathForRTDParsing);
			Manifest manifest = new Manifest();
			List<ManifestFile> manifestFileList = new List<ManifestFile>();
			foreach (string fileToAdd in filesToAdd)
			{
				string[] fileInfo = fileToAdd.Split(new Char[] { ',' });
				string directoryKey = fileInfo[0];
				// The file is looked up under the working folder for its key, e.g.
				// PROGRAM_PATH,Foo.dll becomes WorkingPath\progpath\Foo.dll.
				string directoryPath = this.m_directoryPathLookupTable[directoryKey];
				string fileName = fileInfo[1];
				string fullPath = Path.Combine(directoryPath, fileName);

				this.AddFileEntryToManifest(directoryKey, fullPath, fileName, fileManager, manifestFileList);
			}

			// Forced entries are "key,partialPath,fullPath"; the checksum is taken from the copy
			// in the forced files directory while FileName keeps the relative path.
			foreach (string forcedFile in ForcedFileProcessor.GetForcedFiles(this.ForcedFileList, this.ForcedFilesPath))
			{
				string[] fileInfo = forcedFile.Split(new Char[] { ',' });
				string directoryKey = fileInfo[0];
				string directoryPath = this.m_directoryPathLookupTable[directoryKey];
				string fileName = fileInfo[1];
				string fullPath = fileInfo[2];

				this.AddFileEntryToManifest(directoryKey, fullPath, fileName, fileManager, manifestFileList);
			}
			// With no files this is an empty array, and the serializer writes no File elements.
			manifest.File = manifestFileList.ToArray();

			// Generate the manifest
			XmlSerializer writer = new XmlSerializer(typeof(Manifest));

			// Overwrites any existing manifest file.
			StreamWriter mfestFileStream = new StreamWriter(this.ManifestFilePath);
			writer.Serialize(mfestFileStream, manifest);
			mfestFileStream.Close();

			// Will replace the content of the pt_today rtd and write the output file.
			this.RemoveEntriesFromRTDFileList();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Skips PRODSVC_PATH entries, files that do not exist and VerInfo.ini in any letter case
		/// (the name is upper-cased before the compare); the checksum is FileManger's lowercase hex
		/// SHA-1 text.
		/// </summary>
		private void AddFileEntryToManifest(string directoryKey, string fullPath, string fileName, FileManger fileManager, List<ManifestFile> manifestFileList)
		{
			// ProductServices does NOT need a manifest entry and would  take a lot (500) of files comparisons
			if (!directoryKey.Equals(PRODSVC_PATH_KEY) && File.Exists(fullPath) && !fileName.ToUpper().Equals("VERINFO.INI"))
			{
				string checksum = fileManager.GetFileChecksum(fullPath);

				ManifestFile mfile = new ManifestFile()
				{
					FileName = fileName,
					DirectoryKey = directoryKey,
					Checksum = checksum
				};

				manifestFileList.Add(mfile);
			}
		}

		private void BuildPathsAndLookupTable()
		{
			// PTCHM_PATH and HELP_PATH both map to the same help folder; with the defaults,
			// PROGRAM_PATH becomes c:\PatchVMShare\_patches\working\PTXA\progpath.
			this.m_directoryPathLookupTable = new Dictionary<string, string>()
			{
				{ ManifestBuilder.PROGRAM_PATH_KEY, Path.Combine(this.WorkingPath, "progpath") },
				{ ManifestBuilder.DATA_PATH_KEY, Path.Combine(this.WorkingPath, "datapath") },
				{ ManifestBuilder.PTTODAY_PATH_KEY, Path.Combine(this.WorkingPath, "PTToday") },
				{ ManifestBuilder.PTCHM_PATH_KEY, Path.Combine(this.WorkingPath, "help") },
				{ ManifestBuilder.HELP_PATH_KEY, Path.Combine(this.WorkingPath, "help") },
				{ ManifestBuilder.DOC_PATH_KEY, Path.Combine(this.WorkingPath, "doc") },
				{ ManifestBuilder.PRODSVC_PATH_KEY, Path.Combine(this.WorkingPath, "ProductServices") },
				{ ManifestBuilder.FRMV_PATH_KEY, Path.Combine(this.WorkingPath, "FormViewer") },
				{ ManifestBuilder.AIS_PATH_KEY, Path.Combine(this.WorkingPath, "AIS") },
				{ ManifestBuilder.PVSW_PATH_KEY, Path.Combine(this.WorkingPath, "pvsw") } };

			// With the defaults the manifest path becomes c:\src\paw\mainline\install\SR Updates
			// Installshield\patch_improvement\FileManifest.xml.
			string patch_improvementPath = Path.Combine(this.SourceCodePath, PATCH_IMPROVEMENT_SUBFOLDER);
			this.PathKeysFile = Path.Combine(patch_improvementPath, ManifestBuilder.RTD_PATH_KEY_FILE_NAME);
			this.ManifestFilePath = Path.Combine(patch_improvementPath, ManifestBuilder.FILE_MANIFEST_NAME);
			this.ForcedFileList = Path.Combine(patch_improvementPath, ManifestBuilder.FORCED_FILE_LIST_FILE_NAME);
			this.OutputPathForRTDParsing = Path.Combine(patch_improvementPath, ManifestBuilder.RTD_PARSING_OUTPUT_FILE_NAME);
		}

		/// <summary>
		/// Removes patches which are added to the workspace to the create build/patch
		/// </summary>
		private void RemoveEntriesFromRTDFileList()
		{
			var rtdPatchOutputFileLines = File.ReadAllLines(this.OutputPathForRTDParsing).ToList<string>();
			List<string> entriesToBeRemoved = new List<string>();
			foreach (FileEntry fileEntry in this.m_parser.OverAllFileEntries)
			{
				// Only ADD actions are matched, in any letter case.
				if (fileEntry.Action.ToUpper().Equals("ADD"))
				{
					string folderKey = fileEntry.FolderKey;
					string entryName = fileEntry.FileName;
					// Remove the base path, leaving us with the last \\ on the base path...we don't need the \\;
					string path;
					// FindFileInFolder returns the full path or an empty string; both paths are
					// upper-cased before the base is removed, so working\progpath\Sub\foo.dll
					// yields "SUB\FOO.DLL", and a file that is not found yields an empty path that
					// is skipped below.
					path = this.m_parser.FindFileInFolder(entryName, this.m_directoryPathLookupTable[folderKey]).ToUpper()
						.Replace(this.m_directoryPathLookupTable[folderKey].ToUpper(), "").TrimStart(new Char[] { '\\', Path.DirectorySeparatorChar });
					
					if (!string.IsNullOrEmpty(path))
					{
						entriesToBeRemoved.Add(folderKey + "," + path);
					}
				}
			}

			foreach (string entryToBeRemoved in entriesToBeRemoved)
			{
				// The compare ignores case because the built entries are upper-cased; RemoveAll
				// drops every matching line, duplicates included.
				rtdPatchOutputFileLines.RemoveAll(entry => entry.Equals(entryToBeRemoved, StringComparison.OrdinalIgnoreCase));
			}

			// Remove is case-sensitive and drops only the first exact match.
			rtdPatchOutputFileLines.Remove("PROGRAM_PATH,AdvisorRules.xml");
			// Added after the manifest was serialized, so it changes only the list;
			// AddFileEntryToManifest would skip it anyway.
			rtdPatchOutputFileLines.Add("DATA_PATH,VerInfo.ini");
			StringBuilder content = new StringBuilder();
			foreach (var file in rtdPatchOutputFileLines)
			{
				// Case-sensitive prefix test: it drops both "PROGRAM_PATH,API\x.dll" and
				// "PROGRAM_PATH,APIHelper.dll".
				if (!file.StartsWith("PROGRAM_PATH,API"))
				{
					content.AppendLine(file);
				}
			}
			// Replaces the whole list file.
			File.WriteAllText(this.OutputPathForRTDParsing, content.ToString());
		}
		#endregion
	}
}
