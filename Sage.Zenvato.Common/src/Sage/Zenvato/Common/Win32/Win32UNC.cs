using System;

namespace Sage.Zenvato.Common.Win32
{
    /// <summary>
    /// Helper class for dealing with NetworkPaths and UNC paths
    /// </summary>
    public static class Win32UNC
    {
        /// <summary>
        /// Is a given path a UNC Path?
        /// </summary>
        /// <param name="path">The full path in case sensitive form to test. (e.g. \\machine_name\resource\file.txt)</param>
        /// <returns>True if the path starts with a double backslash.</returns>
        public static bool IsUNCPath(string path)
        {
            return path.StartsWith(@"\\");
        }
    }
}
