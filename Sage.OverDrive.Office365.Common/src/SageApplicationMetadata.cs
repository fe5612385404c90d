/*
 * Settable record of an application version and its role flags; the Version constructor stores the
 * version's text form, so new Version(1, 2, 3) becomes "1.2.3".
 */
namespace Sage.OverDrive.Office365
{
    using System;

    public class SageApplicationMetadata
    {
        public SageApplicationMetadata() { }

        public SageApplicationMetadata(Version version)
        {
            Version = version.ToString();
        }

        public string Version { get; set; }

        public bool IsRolesEnabled { get; set; }

        public bool AreRolesApplied { get; set; }

        public DateTime? RoleApplyStartedUtc { get; set; }
    }
}
