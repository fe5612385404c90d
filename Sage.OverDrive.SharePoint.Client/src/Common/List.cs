namespace Sage.OverDrive.SharePoint.Common
{
    /// <summary>
    /// The list model under the shared name the client files import; inside the client namespace
    /// the plain name resolves to <see cref="Client.List"/>.
    /// </summary>
    public class List : Client.List
    {
    }

    /// <summary>
    /// The item model under the shared name the client files import.
    /// </summary>
    public class ListItem : Client.ListItem
    {
    }
}
