/*
 * Round-trips strings through the Windows Data Protection API bound to the local machine: text is
 * UTF-8 encoded, protected and carried as Base64, and the unprotect method reverses those steps in
 * the opposite order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sage.Data.Exchange.GraphExcelAPI
{
    internal static class ProtectionHelper
    {
        public static string MachineProtectString(string plaintext)
        {
            // Encrypt the given string using the Data Protection API.
            byte[] protectedValue = ProtectedData.Protect(
                           Encoding.UTF8.GetBytes(plaintext),
                           optionalEntropy: null,
                           scope: DataProtectionScope.LocalMachine);

            // Base64 turns the binary blob into storable text; with LocalMachine scope and no
            // entropy, it unprotects only on this same machine.
            return Convert.ToBase64String(protectedValue);
        }

        public static string MachineUprotectString(string cyphertext)
        {
            // Decrypt the given string using the Data Protection API.
            byte[] unencryptedValue = ProtectedData.Unprotect(
                           Convert.FromBase64String(cyphertext),
                           optionalEntropy: null,
                           scope: DataProtectionScope.LocalMachine);

            return Encoding.UTF8.GetString(unencryptedValue);
        }
    }
}
