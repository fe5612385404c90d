// Stand-in for the Windows network share list (mapped drives and shared folders). A Linux path is already the
// same for every process on the machine, so it needs no UNC form and comes back unchanged.
namespace Sage.Zenvato.Common
{
	public static class ShareCollection
	{
		public static string PathToUnc(string path)
		{
			return path;
		}
	}
}
