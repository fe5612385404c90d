// The namespace that CustomerCreditMemoView.cs imports; nothing in it is used.
namespace Sage.Data.Exchange.SyveVik.TransactionHelpers
{
    internal static class NamespaceMarker
    {
    }
}
