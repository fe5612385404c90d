namespace Sage.OverDrive.Office365
{
    /// <summary>
    /// Types of sync resources, these represent different types of sheets in a workbook.
    /// </summary>
    public static class SyncResourceKinds
    {
        public const string Workbook = "Workbook";
        public const string List = "List";
    }    
}
