/*
 * Declares the dataset value type shared across the program and the error raised when a dataset's
 * cloud data is linked to another machine.
 */
namespace Sage.Data.Exchange.Common
{
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// The cloud data of the dataset is linked to another machine
    /// </summary>
    public class SyncFromOtherMachineException : ApplicationCodeException
    {
        /// <summary>
        /// Passes a fixed message and the code "SyncFromOtherMachine" to the base, so every
        /// instance carries the same text and code.
        /// </summary>
        public SyncFromOtherMachineException()
            : base("The data set is synchronised from another machine.", "SyncFromOtherMachine")
        {
        }
    }

    /// <summary>
    /// Immutable: each value is set once by the constructor and exposed through a getter only, and
    /// one class serves both the plain and the role-aware dataset interfaces.
    /// </summary>
    public class Dataset : IDataset2, IRoleEnabledDataset
    {
        public Dataset(string identifier, string name, string description, string installLocation, string globalIdentifier, bool isRoleEnabled)
        {
            Identifier = identifier;
            Name = name;
            Description = description;
            InstallLocation = installLocation;
            GlobalIdentifier = globalIdentifier;
            IsRoleEnabled = isRoleEnabled;
        }

        public string Identifier { get; }

        public string Name { get; }

        public string Description { get; }

        public string InstallLocation { get; }

        public string GlobalIdentifier { get; }

        public bool IsRoleEnabled { get; }
    }
}
