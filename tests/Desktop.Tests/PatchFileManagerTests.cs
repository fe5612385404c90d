/*
 * Builds a patch manifest in a temporary tree from a change report, a working program folder and a
 * forced-file list. Then checks the lists and the XML manifest it writes, how checksum checks
 * report missing and changed files, the batch lines added for forced files, and the choice
 * returned by the patch failure dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using PTPatchFileManager;
using Xunit;

namespace Desktop.Tests
{
	public class PatchFileManagerTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own random root, and
		/// Dispose deletes that root with all its content.
		/// </summary>
		readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		string Write(string relativePath, string content)
		{
			string path = Path.Combine(root, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		// A program report adding one file and modifying another (its name split over two rows), and a forced file and folder.
		ManifestBuilder BuildManifest(string forcedList = "PROGRAM_PATH,FORCED.TXT\r\nDATA_PATH,REPORTS\r\n")
		{
			ManifestBuilder builder = new ManifestBuilder();
			builder.Init(Path.Combine(root, "rtd"), Path.Combine(root, "src"), Path.Combine(root, "work"), Path.Combine(root, "forced"));
			// Thirty-four header lines come before the separator. The assertions expect the two
			// MODIFY rows to be read as OLDFILE.DLL, which is why the file in the working program
			// folder has that name.
			Write("rtd/PTXA.rtd", string.Concat(Enumerable.Repeat("report header\r\n", 34)) + RTDFileParser.LINE_SEPARATOR + "\r\n"
				+ "| ADD    | NEW.DLL      |\r\n| MODIFY | OLD...       |\r\n|        | FILE.DLL     |\r\n" + RTDFileParser.TABLE_BOTTOME_LINE + "\r\n");
			Write("work/progpath/NEW.DLL", "new");
			Write("work/progpath/OLDFILE.DLL", "old");
			Write("forced/FORCED.TXT", "forced");
			Write("forced/REPORTS/A.RPT", "report");
			// The forced list is written beside the manifest, where the builder is expected to
			// look for it.
			Write(Path.Combine(Path.GetDirectoryName(builder.ManifestFilePath), ManifestBuilder.FORCED_FILE_LIST_FILE_NAME), forcedList);

			// Parsed twice, as a rebuild in the same working folder does.
			builder.ParseRTDFiles();
			builder.ParseRTDFiles();
			builder.CreateManifest();
			return builder;
		}

		[Fact]
		public void ManifestBuilder_WritesFileListPathKeysAndManifest()
		{
			ManifestBuilder builder = this.BuildManifest();
			string report = Path.Combine("REPORTS", "A.RPT");

			// The file list leaves out the added NEW.DLL, keeps the modified file, expands the
			// forced folder into its files, and ends with a VerInfo.ini entry that no input names.
			Assert.Equal(new[] { "PROGRAM_PATH,OLDFILE.DLL", "PROGRAM_PATH,FORCED.TXT", "DATA_PATH," + report, "DATA_PATH,VerInfo.ini" },
				File.ReadAllLines(builder.OutputPathForRTDParsing));
			Assert.Equal("PROGRAM_PATH", File.ReadAllText(Path.Combine(Path.GetDirectoryName(builder.ManifestFilePath), ManifestBuilder.RTD_PATH_KEY_FILE_NAME)));
			using (StreamReader reader = new StreamReader(builder.ManifestFilePath))
			{
				Manifest manifest = (Manifest)new XmlSerializer(typeof(Manifest)).Deserialize(reader);
				// Unlike the file list, the manifest includes NEW.DLL and has no VerInfo.ini
				// entry.
				Assert.Equal(new[] { "PROGRAM_PATH,NEW.DLL", "PROGRAM_PATH,OLDFILE.DLL", "PROGRAM_PATH,FORCED.TXT", "DATA_PATH," + report },
					manifest.File.Select(file => file.DirectoryKey + "," + file.FileName));
			}
		}

		[Fact]
		public void ManifestBuilder_DropsAnAddedFileListedInAnotherCase()
		{
			Write("forced/New.dll", "new");
			ManifestBuilder builder = this.BuildManifest("PROGRAM_PATH,New.dll\r\n");

			// With only New.dll forced, that forced entry differs from the added NEW.DLL just in
			// case, and it is left out of the file list.
			Assert.Equal(new[] { "PROGRAM_PATH,OLDFILE.DLL", "DATA_PATH,VerInfo.ini" }, File.ReadAllLines(builder.OutputPathForRTDParsing));
		}

		[Fact]
		public void VerifyManifestChecksums_NamesAMissingFile()
		{
			ManifestBuilder builder = this.BuildManifest();
			string programPath = Path.Combine(root, "work", "progpath");

			// Nothing here copies FORCED.TXT into the program folder, so it is the one path
			// reported, followed by a pipe; the DATA_PATH report file is not checked against this
			// folder.
			Assert.Equal(Path.Combine(programPath, "FORCED.TXT") + "|", new FileManger().VerifyManifestChecksums(builder.ManifestFilePath, "PROGRAM_PATH", programPath));
		}

		[Fact]
		public void VerifyManifestChecksums_NamesEachChangedFile()
		{
			ManifestBuilder builder = this.BuildManifest();
			string programPath = Path.Combine(root, "work", "progpath");
			File.Copy(Path.Combine(root, "forced", "FORCED.TXT"), Path.Combine(programPath, "FORCED.TXT"));
			File.WriteAllText(Path.Combine(programPath, "OLDFILE.DLL"), "changed");

			// The key carries a trailing space, and the result is still expected to name only the
			// changed OLDFILE.DLL, now that FORCED.TXT is present and matches.
			Assert.Equal(Path.Combine(programPath, "OLDFILE.DLL") + "|", new FileManger().VerifyManifestChecksums(builder.ManifestFilePath, "PROGRAM_PATH ", programPath));
		}

		[Fact]
		public void AddForcedFilesToSetupFile_AppendsCopyAndDeleteLinesForAFileAndAFolder()
		{
			string list = Write("list/" + ManifestBuilder.FORCED_FILE_LIST_FILE_NAME, "PROGRAM_PATH,SUB\\FORCED.TXT\r\nDATA_PATH,REPORTS\r\n");
			string batch = Write("setup.bat", "@echo off\r\n");

			ForcedFileProcessor.AddForcedFilesToSetupFile("prog", "data", "forced", Path.GetDirectoryName(list), batch, "tmp");

			// All copy lines come before all delete lines. PROGRAM_PATH entries use prog and the
			// progpath subfolder of tmp, and DATA_PATH entries use data and datapath.
			Assert.Equal(new[] {
				"@echo off",
				"md \"" + Path.Combine("forced", "SUB") + "\"",
				"copy /y \"" + Path.Combine("prog", "SUB\\FORCED.TXT") + "\" \"" + Path.Combine("forced", "SUB\\FORCED.TXT") + "\"",
				"xcopy \"" + Path.Combine("data", "REPORTS") + "\" \"" + Path.Combine("forced", "REPORTS") + "\" /i /e /h /f /j /s /z",
				"del /f /q \"" + Path.Combine("tmp", "progpath", "SUB\\FORCED.TXT") + "\"",
				"rd /s /q \"" + Path.Combine("tmp", "datapath", "REPORTS") + "\"" }, File.ReadAllLines(batch));
		}

		[Theory]
		[InlineData(DialogResult.Yes, "Reboot")]
		[InlineData(DialogResult.No, "Dont_Reboot")]
		public void ShowPatchFailMessage_ReturnsTheUsersChoice(DialogResult choice, string expected)
		{
			EventHandler answer = null;
			// The dialog is modal, so it can only be reached from the Idle event of the message
			// loop it runs. The handler unhooks itself once it finds the dialog, so the button is
			// clicked once.
			answer = (sender, e) =>
			{
				Form dialog = Application.OpenForms.OfType<PatchFailMessage>().FirstOrDefault();
				if (dialog != null)
				{
					Application.Idle -= answer;
					dialog.Controls.OfType<Button>().Single(button => button.DialogResult == choice).PerformClick();
				}
			};
			Application.Idle += answer;

			Assert.Equal(expected, new UIController().ShowPatchFailMessage());
		}
	}
}
