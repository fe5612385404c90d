using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Sage.Zenvato.API.Resolver
{
    internal sealed class ZenvatoConfiguration
    {
        #region Implementation
        #region Static
        private const int PAW_VERSION = 33; //33 is Sage 50 2026
        private const string KERNEL32_DLL = "kernel32.dll";
        private const string ZENVATO_PATH_KEY = "ZenvatoPath";
        static readonly int s_pawProgramCapacity = 1024;
        static string s_programPath = String.Empty;
        static string s_iniFileName = String.Empty;

        /// <summary>
        /// Return the number of characters copied to the return buffer. 
        /// </summary>
        /// <param name="lpApplicationName">The name of the section from which the string will be copied. </param>
        /// <param name="lpKeyName">The name of the key whose associated string is to be retrieved. </param>
        /// <param name="lpDefault">A default string. </param>
        /// <param name="lpReturnedString">The destination buffer for the retrieved string. </param>
        /// <param name="nSize">The size of the destination buffer. </param>
        /// <param name="lpFileName">The name of the initialization file.</param>
        /// <returns>The return value is the number of characters copied to the buffer</returns>
        [DllImport(KERNEL32_DLL, EntryPoint = "GetPrivateProfileStringA")]
        static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        #endregion
        #region Creation
        private ZenvatoConfiguration()
        { }

        #endregion

        #region Properties
        public static string ProgramPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_programPath))
                {
                    s_programPath = GetProgramPathFromINI();
                }
                return s_programPath;
            }
        }

        #endregion
        #region Operations
        private static string GetProgramPathFromINI()
        {
            string pawPath = String.Empty;
            string iniFile = INIFileName;
            if (File.Exists(iniFile) == false)
            {
                throw new FileNotFoundException(iniFile + " does not exist.");
            }

            StringBuilder sb = new StringBuilder(s_pawProgramCapacity);
            if (GetPrivateProfileString("INSTALL", "PROGRAMPATH", String.Empty, sb, s_pawProgramCapacity, iniFile) == 0)
            {
                throw new ApplicationException("The zenvato program path was not specified in " + iniFile);
            }

            pawPath = sb.ToString();
            if (Directory.Exists(pawPath) == false)
            {
                throw new DirectoryNotFoundException("The directory " + pawPath + " does not exist");
            }

            return pawPath;
        }

        #endregion

        #region Attributes
        private static string INIFileName
        {
            get
            {
                const string ini_path_format = @"Sage\Zenvato\Zenvato{0}0.ini";
                string settingPath = string.Format(ini_path_format, PAW_VERSION);
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(path, settingPath);
            }
        }
        #endregion
        #endregion
    }
}
