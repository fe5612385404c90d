/*
 * Converts between plain strings and read-only SecureString values.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Sage.Core.Common.Security
{
    public static class SecureStringHelper
    {
        /// <summary>
        /// Returns the plain text held by a secure string (null for null).
        /// </summary>
        public static string convertToUnSecureString(SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            var pointer = IntPtr.Zero;
            try
            {
                // The text is copied to unmanaged memory and read back from there. The finally
                // block zeroes and frees that copy even if reading it throws.
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        internal static SecureString ToSecureString(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }
            // Making the string read-only stops callers from changing a returned token.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
