// Namespaces that ConnectivityAdapter.cs imports; nothing in them is used.
namespace Sage.OverDrive.Office365.Common
{
}

namespace Sage.OverDrive.Office365.Helpers
{
}
