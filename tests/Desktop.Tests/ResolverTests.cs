/*
 * Checks the assembly resolver against an ini file written at the path the resolver builds. It
 * covers the program path read from the install section, loading assemblies from that folder only
 * between Initialize and UnInitialize, and the exception each bad ini gives. Any existing ini is
 * saved and put back around each test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Sage.Zenvato.API.Resolver;
using Xunit;

namespace Desktop.Tests
{
	public class ResolverTests
	{
		// The path the code builds: under Mono one file named "Sage\Zenvato\Zenvato330.ini" in /usr/share.
		static readonly string Ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sage\Zenvato\Zenvato330.ini");

		// Reads the program path by name, as the backup of the app adapter does; the cached value is cleared first.
		static object ReadProgramPath()
		{
			Type configuration = typeof(AssemblyInitializer).Assembly.GetType("Sage.Zenvato.API.Resolver.ZenvatoConfiguration");
			configuration.GetField("s_programPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
			// The property is read by reflection, so a failure in its getter arrives wrapped in a
			// TargetInvocationException, which the theory below unwraps.
			return configuration.GetProperty("ProgramPath").GetValue(null);
		}

		static void WithIni(string content, Action action)
		{
			string saved = File.Exists(Ini) ? File.ReadAllText(Ini) : null;
			Directory.CreateDirectory(Path.GetDirectoryName(Ini));
			try
			{
				// The file is deleted first so that null content leaves no ini at all.
				File.Delete(Ini);
				if (content != null)
				{
					File.WriteAllText(Ini, content);
				}
				action();
			}
			finally
			{
				File.Delete(Ini);
				if (saved != null)
				{
					File.WriteAllText(Ini, saved);
				}
			}
		}

		static string EmitAssembly(string folder, string name)
		{
			// Save access writes a real dll into the folder, so a load by this full name can only
			// succeed by probing there.
			AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, folder);
			builder.DefineDynamicModule(name, name + ".dll");
			builder.Save(name + ".dll");
			return builder.FullName;
		}

		[Fact]
		public void Initialize_LoadsAssembliesFromTheProgramPathUntilUnInitialize()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string first = EmitAssembly(folder, "ResolverProbeFirst");
			string second = EmitAssembly(folder, "ResolverProbeSecond");

			WithIni("[Install]\r\nPROGRAMPATH = " + folder + "\r\n", () =>
			{
				Assert.Equal(folder, ReadProgramPath());
				AssemblyInitializer.Initialize();
				try
				{
					Assert.Equal(Path.Combine(folder, "ResolverProbeFirst.dll"), Assembly.Load(first).Location);
					Assert.Throws<FileNotFoundException>(() => Assembly.Load("ResolverProbeMissing"));
				}
				finally
				{
					AssemblyInitializer.UnInitialize();
				}
				// The second assembly is used here because the first one is already loaded and
				// would be found without the resolver.
				Assert.Throws<FileNotFoundException>(() => Assembly.Load(second));
			});
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// The third row's key is found under the section written in capitals and with bare
		/// newlines, so that row fails on the folder. In the second row, PROGRAMPATH under another
		/// section does not count, so that row fails on the missing key.
		/// </summary>
		[Theory]
		[InlineData(null, typeof(FileNotFoundException))]
		[InlineData("[INSTALL]\nDATAPATH=/\n[OTHER]\nPROGRAMPATH=/\n", typeof(ApplicationException))]
		[InlineData("[INSTALL]\nPROGRAMPATH=/no/such/folder\n", typeof(DirectoryNotFoundException))]
		public void ProgramPath_FailsOnAMissingIniKeyOrFolder(string content, Type expected)
		{
			WithIni(content, () => Assert.IsType(expected, Assert.Throws<TargetInvocationException>(() => ReadProgramPath()).InnerException));
		}
	}
}
