namespace Sage.OverDrive.SharePoint.Client
{
    /// <summary>
    /// Result of the EnsureListPresent operation.
    /// </summary>
    public enum UpsertListResult
    {
        /// <summary>
        /// There were no detected differences between the proposed list and the existing list.
        /// </summary>
        NoChanges,

        /// <summary>
        /// The list (same ID) was modified by adding attributes.
        /// </summary>
        Modified,

        /// <summary>
        /// The list was created (new, could have had same ID as deleted list).
        /// </summary>
        Created,
        /// <summary>
        /// The list was already ensured earlier in this operation.
        /// </summary>
        Unknown,
    }
}
