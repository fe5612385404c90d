/*
 * Extension methods that derive identifiers and flags from a dataset, falling back when it does
 * not implement IDataset2 or IRoleEnabledDataset.
 */
namespace Sage.OverDrive.Office365
{
    using Sage.Core.Cryptography;
    using Sage.Data.Exchange.Model;
    using System;

    public static class DatasetExtensions
    {
        private const int CompactHashLength = 16;

        /// <summary>
        /// Returns null when the dataset is not an IDataset2 or has no install location.
        /// </summary>
        public static string GetInstallId(this IDataset dataset)
        {
            var dset2 = dataset as IDataset2;
            if (dset2?.InstallLocation == null)
                return null;
            return GetCompactHash(dset2.InstallLocation);
        }

        private static String GetCompactHash(string installLocation)
        {
            // SHA-256 yields 32 bytes, which Base64 renders as 44 characters, so taking the first
            // 16 always fits.
            return Convert.ToBase64String(Cryptography.Hash(installLocation, "utf8", Algorithm.SHA256)).Substring(0, CompactHashLength);
        }

        public static string GetGlobalIdentifier(this IDataset dataset)
        {

            var dset2 = dataset as IDataset2;
            // Uses GlobalIdentifier when present, otherwise the plain Identifier.
            return dset2?.GlobalIdentifier ?? dataset.Identifier;
        }

        public static bool IsRoleEnabled(this IDataset dataset)
        {
            var roleenabled = dataset as IRoleEnabledDataset;
            // Datasets without the role interface count as not role-enabled.
            return roleenabled?.IsRoleEnabled ?? false;
        }
    }
}
