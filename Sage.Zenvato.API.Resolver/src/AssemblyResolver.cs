/*
 * Hooks the current AppDomain's assembly resolution so that failed loads are retried by simple
 * name in a list of registered folders. A lazily created singleton, guarded by a shared lock,
 * holds that list. Attach adds folders, and Release disposes the singleton, which unsubscribes its
 * handlers. A candidate DLL is accepted only when its full name matches the request exactly, with
 * a looser version rule for Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Sage.Zenvato.API.Resolver
{
    /// <summary>
    /// Utility class to attach a program location to the assembly resolution paths.
    /// </summary>
    internal sealed class AssemblyResolver : IDisposable
    {
        #region Interface
        #region Static
        /// <summary>
        /// Attach the specified folder to the resolvable paths.  For example, if an assembly
        /// was located in C:\Windows\Microsoft.NET\Framework64\v2.0.50727\System.Web.dll, 
        /// attaching C:\Windows\Microsoft.NET\Framework64\v2.0.50727 will allow .NET to resolve
        /// when an assembly requests System.Web.dll.
        /// </summary>
        /// <param name="folder">A folder containing .NET assemblies</param>
        public static void Attach(string folder)
        {
            // Creates the singleton on first use; attaching the same folder string again is
            // ignored by AddFolder.
            Instance.AddFolder(folder);
        }

        public static void Release()
        {
            // Checked once outside the lock to avoid locking when nothing is attached, then again
            // inside so two callers cannot both dispose.
            if (s_assemblyResolver != null)
            {
                lock (s_syncRoot)
                {
                    if (s_assemblyResolver != null)
                    {
                        s_assemblyResolver.Dispose();
                        s_assemblyResolver = null;
                    }
                }
            }
        }

        #region Singleton management
        private static AssemblyResolver Instance
        {
            get
            {
                if (s_assemblyResolver == null)
                {
                    lock (s_syncRoot)
                    {
                        if (s_assemblyResolver == null)
                        {
                            s_assemblyResolver = new AssemblyResolver(AppDomain.CurrentDomain);
                        }
                    }
                }
                return s_assemblyResolver;
            }
        }
        #endregion

        #endregion
        #endregion
        #region Implementation
        #region Static members
        static object s_syncRoot = new object();
        static AssemblyResolver s_assemblyResolver;
        #endregion
        #region Instance members
        /// <summary>
        /// Folders are searched in insertion order, and the first acceptable DLL wins. Duplicates
        /// are detected by exact, case-sensitive string comparison.
        /// </summary>
        List<string> m_folders = new List<string>();

        AppDomain m_targetAppDomain;
        private AssemblyResolver(AppDomain appDomain)
        {
            m_targetAppDomain = appDomain;
        }

        private void AddFolder(string folder)
        {
            if (!m_folders.Contains(folder))
            {
                m_folders.Add(folder);
                // Subscribes only when the first folder arrives, so the handlers are attached once
                // per instance however many folders follow.
                if (m_folders.Count == 1)
                {
                    m_targetAppDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
                    m_targetAppDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(ResolveAssembly);
                }

                // With shadow copying on, the folder is also placed at the front of the PATH
                // environment variable.
                if (m_targetAppDomain.ShadowCopyFiles)
                {
                    PrependToEnvironmentPath(folder);
                }
            }
        }

        private void PrependToEnvironmentPath(string folder)
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            string[] searchPaths = path.Split(Path.PathSeparator);
            // Prepends only when the first PATH entry is not already this folder. For example,
            // with PATH "C:\App;C:\Windows" and folder "c:\app\", the entries match, so PATH is
            // left unchanged.
            if ((searchPaths.Length == 0) || !CheckPathsMatch(searchPaths[0], folder))
            {
                path = folder + Path.PathSeparator + path;
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Both paths get a trailing backslash and are then compared case-insensitively, so
        /// "C:\App" and "c:\app\" match. A null or empty argument gives false.
        /// </summary>
        private bool CheckPathsMatch(string path1, string path2)
        {
            bool match = false;
            if (!string.IsNullOrEmpty(path1) && !string.IsNullOrEmpty(path2))
            {
                if (!path1.EndsWith("\\"))
                {
                    path1 += "\\";
                }
                if (!path2.EndsWith("\\"))
                {
                    path2 += "\\";
                }
                match = string.Compare(path1, path2, true) == 0;
            }
            return match;
        }

        private Assembly ResolveAssembly(object sender, System.ResolveEventArgs args)
        {
            Assembly foundAssembly = null;
            if ((args != null) && !string.IsNullOrEmpty(args.Name))
            {
                var parts = args.Name.Split(',');
                // Picks the load method used below. A reflection-only requester gets
                // ReflectionOnlyLoadFrom; otherwise, including when there is no requester,
                // LoadFrom is used.
                bool reflectionOnly = (args.RequestingAssembly != null) && args.RequestingAssembly.ReflectionOnly;
                var tempName = new AssemblyName(args.Name);
                // A request without a public key token becomes an empty byte array, which formats
                // as an empty string for the token comparison in the Newtonsoft.Json case.
                var nameTokenKey = BitConverter.ToString(tempName.GetPublicKeyToken() ?? new byte[0]);
                foreach (var folder in m_folders)
                {
                    string requestedAssembly = System.IO.Path.Combine(folder, parts[0]) + ".dll";
                    if (File.Exists(requestedAssembly))
                    {
                        // Reads the candidate's identity from its file, so a file is loaded into
                        // the domain only once it has been accepted.
                        var foundAsmName = AssemblyName.GetAssemblyName(requestedAssembly);
                        var foundAsmTokenKey = BitConverter.ToString(foundAsmName.GetPublicKeyToken());

                        Trace.WriteLine("Considering Assembly at path:" + requestedAssembly);
                        // FullName covers name, version, culture and public key token, so a
                        // difference in any of them rejects the file unless the special case below
                        // applies.
                        if (foundAsmName.FullName == tempName.FullName)
                        {
                            Trace.WriteLine("Sage.Zenvato.API.Resolver - Assembly FullName values match exactly.  Assembly accepted.");
                            foundAssembly = reflectionOnly ? Assembly.ReflectionOnlyLoadFrom(requestedAssembly) : Assembly.LoadFrom(requestedAssembly);
                            break;
                        }
                        else
                        {
                            Trace.WriteLine("Sage.Zenvato.API.Resolver - Requested Assembly: [" + tempName.FullName + "]");
                            Trace.WriteLine("Sage.Zenvato.API.Resolver -     Found Assembly: [" + foundAsmName.FullName + "]");

                            // Newtonsoft.Json is accepted at a higher major version, or at the
                            // same major with an equal or higher minor, if culture and token also
                            // match. Requested 12.0 with found 13.0 passes; requested 13.1 with
                            // found 13.0 fails.
                            if (string.Compare(Path.GetFileNameWithoutExtension(requestedAssembly), "Newtonsoft.Json", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // Special case - allow configuration change yet remain compatible
                                if ((tempName.Version.Major < foundAsmName.Version.Major)
                                    || ((tempName.Version.Major == foundAsmName.Version.Major) && (tempName.Version.Minor <= foundAsmName.Version.Minor)))
                                {
                                    if (tempName.CultureInfo.ToString().Equals(foundAsmName.CultureInfo.ToString())
                                        && nameTokenKey.Equals(foundAsmTokenKey))
                                    {
                                        Trace.WriteLine("Assembly accepted.");
                                        foundAssembly = reflectionOnly ? Assembly.ReflectionOnlyLoadFrom(requestedAssembly) : Assembly.LoadFrom(requestedAssembly);
                                        break;
                                    }
                                }
                            }
                            // Reached for every inexact match that was not accepted above; the
                            // loop then tries the next folder.
                            Trace.WriteLine("Sage.Zenvato.API.Resolver - Assembly FullName values do not match exactly.  Assembly rejected - check installed configuration.");
                        }
                    }
                }
            }
            // Null means no registered folder held an acceptable file, which leaves the request to
            // any other handler or to the runtime's load failure.
            return foundAssembly;
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// A new delegate over the same instance method equals the one added, so these removals
        /// unsubscribe both handlers.
        /// </summary>
        public void Dispose()
        {
            m_folders.Clear();
            m_targetAppDomain.AssemblyResolve -= new ResolveEventHandler(ResolveAssembly);
            m_targetAppDomain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(ResolveAssembly);
        }

        #endregion
        #endregion
    }
}
