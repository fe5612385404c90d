using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PTPatchFileManager
{
	/// <summary>
	/// When applying a patch on the customer's machine, sometimes we are unable to delete files and directories if the patch contains
	/// directories which should be removed. In those cases, InstallShield is unable to update the files within the directory. The
	/// goal is to take all the files for a forced directory patch, place those files somewhere else on the users machine
	/// and perform the update from there. 
	/// The steps performed by the class are:
	/// 1. Getting the forced file list - this is a build configurable list of paths (files & directories)
	/// 2. Add the forced file list to the RTParse output file (This is the file used for producing the manifest file)
	/// 3. Appending file copy commands to the setup.bat to copy from the forced file destination path to the program and/or data destination path
	/// </summary>
	public class ForcedFileProcessor
	{
		/// <summary>
		/// Command line to recursively copy and entire directory without prompting for folder or file name
		/// </summary>
		private static readonly string DIRECTORY_COPY = "xcopy \"{0}\" \"{1}\" /i /e /h /f /j /s /z";

		/// <summary>
		/// Command line to copy a file without prompting when the file already exists
		/// </summary>
		private static readonly string FILE_COPY = "copy /y \"{0}\" \"{1}\"";

		/// <summary>
		/// Creates the folders in the forced file destination path. This path is arbitrary, but needs to exist before copying can occur
		/// </summary>
		private static readonly string MAKEDIR = "md \"{0}\"";

		/// <summary>
		/// Removes the directory, and all files and subdirectories including 'read only' files without prompting
		/// </summary>
		private static readonly string REMOVEDIR = "rd /s /q \"{0}\"";

		/// <summary>
		/// Removes the file without prompting
		/// Note: This command will delete 'ready only' files, however, it does not remove directories
		/// </summary>
		private static readonly string FILE_DELETE = "del /f /q \"{0}\"";

		/// <summary>
		/// Appends forced file commands to the end of the batch file
		/// </summary>
		/// <param name="programPath">Path to the Product Service Program directory (Program path)</param>
		/// <param name="dataPath">Path to the Product Service Data directory (Data path)</param>
		/// <param name="forcedFileDestinationPath">Path to the location where the forced file directory will be created (as part of the batch file processing)</param>
		/// <param name="forcedFileListPath">Path to the '...\install\SR Updates Installshield\patch_improvement' directory</param>
		/// <param name="batchFilePath">Path to the setup.bay file used for patching</param>
		/// <param name="patchWorkingDirectory">Path to the windows 'temp' directory where files are unpacked</param>
		public static void AddForcedFilesToSetupFile(string programPath, string dataPath,
			string forcedFileDestinationPath, string forcedFileListPath,
			string batchFilePath, string patchWorkingDirectory)
		{
			// The source 'CopyFiles.bat' has commands to copy to a work directory, here we are directing the forced file copy
			// commands to specific to the location where the directory overwrite should occur.
			// We are also inserting commands to remove the directories within the temp directory so the files will be updated correctly

			string[] templateFile = System.IO.File.ReadAllLines(System.IO.Path.Combine(forcedFileListPath,
				ManifestBuilder.FORCED_FILE_LIST_FILE_NAME));
			StringBuilder forcedFileCommands = new StringBuilder();
			// Get the 'make directory' commands for the destination
			ForcedFileProcessor.AddSubDirectoriesCreateCommands(templateFile, forcedFileDestinationPath, forcedFileCommands);
			// Create 'copy' commands for the destination
			ForcedFileProcessor.AddCopyCommands(templateFile, forcedFileDestinationPath, programPath, dataPath, forcedFileCommands);
			// Create `delete` commands for the locations in the installer temp directory
			ForcedFileProcessor.AddDeleteCommands(templateFile, patchWorkingDirectory, forcedFileCommands);

			ForcedFileProcessor.AppendLinesToFile(batchFilePath, forcedFileCommands);
		}

		/// <summary>
		/// The RTParse tool can create a file which has entries for files to be downloaded and applied via a patch,
		/// but there are some special cases. Those cases, primarily those which Mozart is unable to handle (and the Java field sales client doesn't support).
		/// This method combines those special cases into the existing file output from the FileManifest description (.RTD)
		/// </summary>
		/// <param name="pathToParseFile">Path to the newly created parse file</param>
		/// <param name="pathToForcedFileList">A one per line (up to 10 file names or directories) which have files to overwrite</param>
		/// <param name="pathToForcedFileDirectory">Path to the reference files we will use to overwrite those files which are going to be refreshed</param>
		public static void AppendForcedFilesToParseFile(string pathToParseFile, string pathToForcedFileList, string pathToForcedFileDirectory)
		{
			List<string> forcedFiles = ForcedFileProcessor.GetForcedFiles(pathToForcedFileList, pathToForcedFileDirectory);
			StringBuilder forcedFilesContent = new StringBuilder();

			foreach (string entry in forcedFiles)
			{
				string[] fileInformation = entry.Split(new Char[] { ',' });
				forcedFilesContent.AppendLine(String.Format("{0},{1}", fileInformation[0], fileInformation[1]));
			}

			ForcedFileProcessor.AppendLinesToFile(pathToParseFile, forcedFilesContent);
		}

		/// <summary>
		/// Generates an enumerated list of the forced files in the forced file directory. If the file list has folders,
		/// the folders are recursively searched and all files within the folders are added to the list.
		/// The top level folders can be either PROGRAM or DATA and will be added to the correct root when they are copied
		/// </summary>
		/// <param name="pathToForcedFileList">ForcedFileList.txt: The file containing which files are to be included</param>
		/// <param name="pathToForcedFileDirectory">ForcedFiles directory: Contains a copy of all the files/directories to be included in the patch</param>
		/// <returns>Returns a list of file information (folder key, partial path, full path)</returns>
		public static List<string> GetForcedFiles(string pathToForcedFileList, string pathToForcedFileDirectory)
		{
			string[] templateFile = System.IO.File.ReadAllLines(pathToForcedFileList);
			List<string> forcedFiles = new List<string>();

			foreach (string fileEntry in templateFile)
			{
				// The template contains two values, a folder key for root folder the path uses (PROGRAM or DATA)
				// and the partial path (this is required so the directories outside the source code don't need to be known, 
				// thus this is a configurable process)

				string[] fileInformation = fileEntry.Split(new Char[] { ',' });
				string folderKey = fileInformation[0];
				string fullPath = System.IO.Path.Combine(pathToForcedFileDirectory, fileInformation[1]);

				if (System.IO.File.Exists(fullPath))
				{
					ForcedFileProcessor.AddFileInformation(forcedFiles, folderKey, fileInformation[1], fullPath);
				}
				else if (Directory.Exists(fullPath))
				{
					ForcedFileProcessor.AddDirectory(forcedFiles, pathToForcedFileDirectory, folderKey, fileInformation[1]);
				}
			}
			return forcedFiles;
		}

		/// <summary>
		/// Add a folder (and its child folders and files) to the forced file entries (files to be copied as part of the setup.batch)
		/// </summary>
		/// <param name="forcedFiles">List of files</param>
		/// <param name="pathToForcedFileDirectory">Path to the folder containing the forced file population</param>
		/// <param name="directoryKey">Directory the files will eventually reside within</param>
		/// <param name="partialDirectoryPath">The sub directory (starting from the top) of the folder containing the files</param>
		private static void AddDirectory(List<string> forcedFiles, string pathToForcedFileDirectory, string directoryKey, string partialDirectoryPath)
		{
			string fullPath = System.IO.Path.Combine(pathToForcedFileDirectory, partialDirectoryPath);
			// ForcedFiles/Data + Directory (to copy)
			string[] files = System.IO.Directory.GetFiles(fullPath);
			foreach (string file in files)
			{
				string newPartialPath = System.IO.Path.Combine(partialDirectoryPath, System.IO.Path.GetFileName(file));
				ForcedFileProcessor.AddFileInformation(forcedFiles, directoryKey, newPartialPath, file);
			}

			string[] subDirectories = System.IO.Directory.GetDirectories(fullPath);
			foreach (string subDirectory in subDirectories)
			{
				string newPartialPath = System.IO.Path.Combine(partialDirectoryPath, System.IO.Path.GetFileName(subDirectory));
				ForcedFileProcessor.AddDirectory(forcedFiles, pathToForcedFileDirectory, directoryKey, newPartialPath);
			}
		}

		/// <summary>
		/// Add a file's information to the forced file list
		/// </summary>
		/// <param name="forcedFiles">File list to add to</param>
		/// <param name="directoryKey">config key (allows for targetting PROGRAM or DATA)</param>
		/// <param name="filePath">the shortened file path (same as is shown on the disk in the other patch files)</param>
		/// <param name="fullPath">Full file path</param>
		private static void AddFileInformation(List<string> forcedFiles, string directoryKey, string filePath, string fullPath)
		{
			forcedFiles.Add(string.Format("{0},{1},{2}", directoryKey, filePath, fullPath));
		}

		/// <summary>
		/// In the batch file, a copy entry is made which contains the destination. 
		/// In the template, the batch file has a directory based copy commands which
		/// commands (which based on forced file data entries) are used to create folders for the new files
		/// It is harmless to create the folder twice, and this is necessary if there are files in multiple directories
		/// </summary>
		/// <param name="fileList">List of entries from the forced file list</param>
		/// <param name="forcedFilePath">Path where the forced file will be copied (to be copied into the program destination</param>
		/// <param name="forcedFileCommands">Batch file builder</param>
		private static void AddSubDirectoriesCreateCommands(string[] fileList,
			string forcedFilePath, StringBuilder forcedFileCommands)
		{
			foreach (string entryInformation in fileList)
			{
				string[] entryValues = entryInformation.Split(new Char[] { ',' });

				// Take exising directories (where the file is to reside)
				// eg- If we have \c\a\foo.txt, we are going for \c
				int endOfDirectory = entryValues[1].LastIndexOf('\\');
				if (endOfDirectory > 0)
				{
					string directoryStructure = entryValues[1].Substring(0, endOfDirectory);
					string makeDirectoryCommand = string.Format(MAKEDIR, System.IO.Path.Combine(forcedFilePath, directoryStructure));
					forcedFileCommands.AppendLine(makeDirectoryCommand);
				}
			}
		}

		/// <summary>
		/// Adds copy commands to the batch file commands. The individual commands will be copying the forced files to the 
		/// directory identified (which is part of the patch) to the location where the patched directory will be updated with the files.
		/// </summary>
		/// <param name="fileList">The file list which has folder key values (to represent either program or data root folders)</param>
		/// <param name="forcedFilePath">Root path for the sub directories (so they don't have to be known ahead of time)</param>
		/// <param name="programPath">Path to the program files during patching (unpacked from the patch)</param>
		/// <param name="dataPath">Path to the data files during patching (unpacked from the patch)</param>
		/// <param name="forcedFileCommands">Batch file builder</param>
		private static void AddCopyCommands(string[] fileList, string forcedFilePath, string programPath,
			string dataPath, StringBuilder forcedFileCommands)
		{
			foreach (string entryInformation in fileList)
			{
				string[] entryValues = entryInformation.Split(new Char[] { ',' });
				// Forced files have the following structures:
				// Where a file is located: "PROGRAM_PATH,AdvisorRules.xml" > "c:\forcedfiles" + "\AdvisorRules.xml"

				string rootpath;
				if (entryValues[0] == ManifestBuilder.PROGRAM_PATH_KEY)
				{
					rootpath = programPath;
				}
				else
				{
					rootpath = dataPath;
				}

				string destinationPath = System.IO.Path.Combine(rootpath, entryValues[1]);
				string sourcePath = System.IO.Path.Combine(forcedFilePath, entryValues[1]);

				// replace the original content with the updated.
				string fileCommand = string.Empty;
				if (ForcedFileProcessor.IsDirectoryEntry(entryValues[1]))
				{
					fileCommand = string.Format(DIRECTORY_COPY, destinationPath, sourcePath);
				}
				else
				{
					fileCommand = string.Format(FILE_COPY, destinationPath, sourcePath);
				}

				if (!string.IsNullOrEmpty(fileCommand))
				{
					forcedFileCommands.AppendLine(fileCommand);
				}
			}
		}

		/// <summary>
		/// Adds delete commands to the batch file builder. The deletes occur in the unpacked temp location
		/// which holds the unpacked setup files. The forced location will contain directories which are missing or contain files which are read only
		/// and thus impossible to update via the normal method.
		/// </summary>
		/// <param name="fileList">The file list which has folder key values (to represent either program or data root folders)</param>
		/// <param name="patchWorkingDirectory">Path to the windows temp folder where the patch unpacks it's files</param>
		/// <param name="forcedFileCommands">Batch file builder</param>
		private static void AddDeleteCommands(string[] fileList, string patchWorkingDirectory, StringBuilder forcedFileCommands)
		{
			foreach (string entryInformation in fileList)
			{
				string[] entryValues = entryInformation.Split(new Char[] { ',' });

				string rootpath;
				if (entryValues[0] == ManifestBuilder.PROGRAM_PATH_KEY)
				{
					rootpath = System.IO.Path.Combine(patchWorkingDirectory, "progpath");
				}
				else
				{
					rootpath = System.IO.Path.Combine(patchWorkingDirectory, "datapath");
				}

				string destinationPath = System.IO.Path.Combine(rootpath, entryValues[1]);

				// replace the original content with the updated.
				string fileCommand = string.Empty;
				if (ForcedFileProcessor.IsDirectoryEntry(entryValues[1]))
				{
					fileCommand = string.Format(REMOVEDIR, destinationPath);
				}
				else
				{
					fileCommand = string.Format(FILE_DELETE, destinationPath);
				}

				if (!string.IsNullOrEmpty(fileCommand))
				{
					forcedFileCommands.AppendLine(fileCommand);
				}
			}
		}

		/// <summary>
		/// Simple function to determine whether an entry is a directory or a file.
		/// This method assumes that a file will have a '.' in it, so if there is no '.' in the path, it must be a directory
		/// </summary>
		/// <param name="entry">Path to the file or directory</param>
		/// <returns>True if the path points to a directory</returns>
		private static bool IsDirectoryEntry(string entry)
		{
			return entry.IndexOf('.') == -1;
		}

		/// <summary>
		/// Appends text to the end of the file, if the file is missing it will be created.
		/// </summary>
		/// <param name="fileToAppendPath">File to append content to</param>
		/// <param name="linesToAdd">Builder containing the strings to write to the file</param>
		private static void AppendLinesToFile(string fileToAppendPath, StringBuilder linesToAdd)
		{
			using (FileStream batchFileStream = System.IO.File.OpenWrite(fileToAppendPath))
			{
				batchFileStream.Seek(0, System.IO.SeekOrigin.End);
				byte[] fileContent = Encoding.ASCII.GetBytes(linesToAdd.ToString());
				batchFileStream.Write(fileContent, 0, fileContent.Length);
				batchFileStream.Flush();
			}
		}
	}
}
