namespace Sage.OverDrive.SharePoint.Client
{
    /// <summary>
    /// SharePoint field types.
    /// See 'Field types and their uses' https://support.office.com/en-us/article/Field-types-and-their-uses-907ec09b-f8e7-4299-9287-c309ef16e6a7
    /// </summary>
    internal static class SPDataTypes
    {
        /// <summary>
        /// Integer value.
        /// </summary>
        public const string Integer = "Integer";

        /// <summary>
        /// Floating point value.
        /// </summary>
        public const string Number = "Number";

        /// <summary>
        /// Leaf text field that allows one-line of plain text to be stored.
        /// </summary>
        public const string Text = "Text";

        /// <summary>
        /// Stores date and time.
        /// </summary>
        public const string DateTime = "DateTime";

        /// <summary>
        /// This field type lets you add multiple lines of rich text. The field editor lets authors select font and paragraph styles, add tables and bulleted lists, insert images and hyperlinks, etc.
        /// </summary>
        public const string Note = "Note";

        /// <summary>
        /// Maximum count of chars when using the 'Text' DataType, to use to enforce best practices.
        /// </summary>
        public const int TextMaxLength = 255;
    }
}
