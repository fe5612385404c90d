/*
 * Relaunches the running executable either as a copied executable outside its original folder or
 * inside a new AppDomain with shadow copying on, so the original files are not held by the running
 * program. A caller builds a ShadowRunner, checks ShouldCopyAndRun or ShouldLaunchShadowedDomain,
 * and then calls CopyAndRun or ShadowAndRun. Both paths stop themselves from recursing: the copied
 * executable's name contains ShadowCopySuffix, and the new domain reports ShadowCopyFiles as
 * "true". Domain_AssemblyResolve loads dependencies from the current directory and its culture
 * subfolders when normal binding fails.
 */
namespace Sage.Data.Exchange.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;

    [Serializable]
    class ShadowRunner
    {
        public const string ShadowCopySuffix = ".ShadowCopy"; // Don't change, this could break other builds that have already copied the previous version.
        public const string SuppressShadowArgument = "/suppressShadowCopy:true";
        public const string ShadowArgument = "/createShadowCopy:true";
        private const string ShadowBaseStub = @"Sage\ShadowCopies\Sage Data Exchange";
        private const string FilePrefix = "file:///";

        public ShadowRunner(string[] args, bool shadowByDefault)
        {
            Args = args;

            if (shadowByDefault)
            {
                // The switch match ignores case, and a null argument array counts as not
                // suppressed.
                DoShadow = Args == null || !Args.Any(a => a.Equals(SuppressShadowArgument, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                DoShadow = Args != null && Args.Any(a => a.Equals(ShadowArgument, StringComparison.InvariantCultureIgnoreCase));
            }


            CurrentExecutablePath = Assembly.GetEntryAssembly().CodeBase;
            if (CurrentExecutablePath.StartsWith(FilePrefix))
            {
                CurrentExecutablePath = CurrentExecutablePath.Substring(FilePrefix.Length - (Path.DirectorySeparatorChar == '/' ? 1 : 0)); // keep the root '/' of a Unix path
            }
            CurrentExecutableName = Path.GetFileName(CurrentExecutablePath);
            WorkingDirectory = Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Used when the paths are already known; it takes no arguments, leaves Args null and
        /// always asks for a shadow copy.
        /// </summary>
        public ShadowRunner(string exePath, string workingDirectory)
        {
            CurrentExecutablePath = exePath;
            CurrentExecutableName = Path.GetFileName(CurrentExecutablePath);
            WorkingDirectory = workingDirectory;
            DoShadow = true;
        }

        public string[] Args { get; private set; }
        public string CurrentExecutablePath { get; private set; }
        public string CurrentExecutableName { get; private set; }
        public string WorkingDirectory { get; private set; }

        /// <summary>
        /// These three stay null until Copy runs.
        /// </summary>
        public string ShadowExecutableDirectory { get; private set; }
        public string CopyExecutablePath { get; private set; }
        public string CopyExecutableName { get; private set; }
        public bool DoShadow { get; private set; }

        public bool ShouldCopyAndRun
        {
            get
            {
                // A copy's name always contains the suffix, so without this check the copy would
                // copy and relaunch itself again.
                if (CurrentExecutableName.Contains(ShadowCopySuffix))
                {
                    return false; // already running as copy
                }

                return DoShadow;
            }
        }

        public bool ShouldLaunchShadowedDomain
        {
            get
            {
                // A domain made by ShadowAndRun has this set to "true", so running the entry
                // assembly inside it does not create another domain.
                if (AppDomain.CurrentDomain.SetupInformation.ShadowCopyFiles == "true")
                {
                    return false; // already shadowed domain
                }

                return true;
            }
        }

        /// <summary>
        /// Starts the copy and returns at once without waiting; the started process's handle is
        /// disposed straight away.
        /// </summary>
        public void CopyAndRun(string[] args)
        {
            Copy();

            var startInfo = new ProcessStartInfo(CopyExecutablePath, GetArgumentString(args))
            {
                WorkingDirectory = WorkingDirectory,
                UseShellExecute = false
            };

            Process.Start(startInfo)?.Dispose();
        }

        public void Copy()
        {
            // Throws when running as the copy or when shadowing is off.
            if (!ShouldCopyAndRun)
            {
                throw new InvalidOperationException();
            }

            ShadowExecutableDirectory = GetShadowExecutableDirectory();
            if (!Directory.Exists(ShadowExecutableDirectory))
            {
                Directory.CreateDirectory(ShadowExecutableDirectory);
            }
            // For example "Tool.exe" becomes "Tool.ShadowCopy.exe".
            CopyExecutableName = Path.GetFileNameWithoutExtension(CurrentExecutableName) + ShadowCopySuffix + ".exe";
            CopyExecutablePath = Path.Combine(ShadowExecutableDirectory, CopyExecutableName);

            CreateCopyOfFile(CurrentExecutablePath, CopyExecutablePath);

            // Copy the config file as well.
            string currentConfigPath = CurrentExecutablePath + ".config";
            string copyConfigPath = CopyExecutablePath + ".config";
            // If the original has no config, an old copied config is deleted so the copy does not
            // run with stale settings.
            if (File.Exists(currentConfigPath))
            {
                CreateCopyOfFile(currentConfigPath, copyConfigPath);
            }
            else if (File.Exists(copyConfigPath))
            {
                File.Delete(copyConfigPath);
            }
        }

        /// <summary>
        /// Runs the same entry assembly again in a new domain that shadow copies its files and
        /// shares this domain's config file; the assembly's exit code is returned.
        /// </summary>
        public int ShadowAndRun(string[] args)
        {
            if (!ShouldLaunchShadowedDomain)
            {
                throw new InvalidOperationException();
            }

            var currentSetup = AppDomain.CurrentDomain.SetupInformation;
            var setup = new AppDomainSetup()
            {
                ApplicationName = currentSetup.ApplicationName + ShadowCopySuffix,
                ShadowCopyFiles = "true",
                ConfigurationFile = currentSetup.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain(setup.ApplicationName, AppDomain.CurrentDomain.Evidence, setup);

            return domain.ExecuteAssembly(CurrentExecutablePath, args);
        }

        public void SetupAssemblyResolver()
        {
            // The handler is static, so it can be registered in any domain that needs the manual
            // lookup.
            AppDomain.CurrentDomain.AssemblyResolve += Domain_AssemblyResolve;
        }

        void CreateCopyOfFile(string source, string target)
        {
            // The copy is skipped when the target is at least as new as the source, so an
            // unchanged executable is not rewritten on each launch.
            if (!File.Exists(target) || IsNewer(source, target))
            {
                try
                {
                    File.Copy(source, target, true);
                }
                catch (Exception ex)
                {
                    // A failed copy is only traced, so Copy carries on and the caller uses
                    // whatever target file already exists.
                    Trace.TraceError("Failed to create a shadow copy '{0}': {1}", target, ex.Message);
                }
            }
        }

        bool IsNewer(string x, string y)
        {
            FileInfo xInfo = new FileInfo(x);
            FileInfo yInfo = new FileInfo(y);

            // Refresh makes the times come from the disk now rather than from cached data.
            xInfo.Refresh();
            yInfo.Refresh();

            // A strict comparison: equal write times count as not newer.
            return xInfo.LastWriteTimeUtc > yInfo.LastWriteTimeUtc;
        }

        public static string GetArgumentString(string[] args)
        {
            // A null array gives an empty command line.
            if (args == null)
            {
                return string.Empty;
            }

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono on Linux splits a command line by shell rules, not the Windows ones: single quotes keep an argument as it is
                return string.Join(" ", args.Select(a => "'" + a.Replace("'", @"'\''") + "'"));
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }
                string arg = args[i];
                // An argument is only quoted when it is empty or holds a space, tab or quote;
                // anything else, backslashes included, is passed as it is.
                bool quote = arg.Length == 0 || arg.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0;
                if (quote)
                {
                    sb.Append('"');
                }
                // Windows command-line rules: a quote is escaped, and so are the backslashes before a quote or the closing quote
                sb.Append(quote ? Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") : arg);
                if (quote)
                {
                    sb.Append('"');
                }
            }

            return sb.ToString();
        }

        string GetShadowExecutableDirectory()
        {
            // This uses the parent of the working directory: "C:\Apps\Foo\bin" gives "Foo", so
            // copies made from different install folders end up in different directories.
            var comName = Path.GetFileName(Path.GetDirectoryName(WorkingDirectory));
            return Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ShadowBaseStub),
                comName);
        }

        public static Assembly Domain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            // Fires only after normal binding has failed; returning null lets that failure stand.
            AssemblyName assemblyName = new AssemblyName(args.Name);

            string currentDir = Directory.GetCurrentDirectory();

            // .Net 4 shadowCopyDirs does not handle subdirs, even under the application base directory.
            // So, we will manually resolve.
            string checkPath;
            // The lookup uses the process's current directory, not the domain's application base.
            checkPath = string.Format(@"{0}\{1}.dll", currentDir, assemblyName.Name);
            if (File.Exists(checkPath))
            {
                return Assembly.LoadFrom(checkPath);
            }

            checkPath = string.Format(@"{0}\{1}.exe", currentDir, assemblyName.Name);
            if (File.Exists(checkPath))
            {
                return Assembly.LoadFrom(checkPath);
            }

            // Satellite assemblies live in a subfolder named after their culture, so the specific
            // culture is tried first and then its neutral parent, such as "fr-FR" and then "fr".
            if (assemblyName.CultureInfo != null)
            {
                checkPath = string.Format(@"{0}\{1}\{2}.dll", currentDir, assemblyName.CultureInfo.Name, assemblyName.Name);
                if (File.Exists(checkPath))
                {
                    return Assembly.LoadFrom(checkPath);
                }

                if (assemblyName.CultureInfo.Parent != null)
                {
                    // Try neutral culture
                    checkPath = string.Format(@"{0}\{1}\{2}.dll", currentDir, assemblyName.CultureInfo.Parent.Name, assemblyName.Name);
                    if (File.Exists(checkPath))
                    {
                        return Assembly.LoadFrom(checkPath);
                    }
                }
            }


            return null;
        }
    }
}
