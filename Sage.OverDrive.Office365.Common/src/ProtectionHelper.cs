/*
 * Encrypts and decrypts strings with Windows DPAPI at local-machine scope, passing ciphertext as
 * Base64; data protected on one machine cannot be unprotected on another.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Sage.OverDrive.Office365
{
    static class ProtectionHelper
    {
        public static string MachineProtectString(string plaintext)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plaintext),
                null,
                DataProtectionScope.LocalMachine));
        }
        public static string MachineUprotectString(string cyphertext)
        {
            // Input that is not valid Base64 throws FormatException here.
            var cyphertextAsBytes = Convert.FromBase64String(cyphertext);
            var result = ProtectedData.Unprotect(cyphertextAsBytes,
                null,
                DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(result);
        }
    }
}
