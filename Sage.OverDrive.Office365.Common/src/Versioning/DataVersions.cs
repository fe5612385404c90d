using System;

namespace Sage.OverDrive.Office365.Versioning
{
    /// <summary>
    /// Convenience class containing DataVersions
    /// </summary>
    public static class DataVersions
    {
        /// <summary>
        /// The current software data version constant
        /// </summary>
        private const string CurrentSoftwareDataVersionConst = "1.2.0.0";

        /// <summary>
        /// The pre check data version constant
        /// </summary>
        private const string PreCheckDataVersionConst = "1.0.0.0";

        /// <summary>
        /// Gets the version of the latest software data.
        /// </summary>
        public static Version CurrentSoftwareDataVersion => new Version(CurrentSoftwareDataVersionConst);

        /// <summary>
        /// Gets the version of the original OverDrive proof-of-concept software.
        /// This version is used to upgrade data from versions that did not check version.
        /// </summary>
        public static Version PreCheckDataVersion => new Version(PreCheckDataVersionConst);
    }
}
