// Stand-in for CjLib (CjLib.DebugUtil): the debug drawing helpers of the library; src/ only names its namespace.
namespace CjLib
{
	public static class DebugUtil
	{
	}
}
