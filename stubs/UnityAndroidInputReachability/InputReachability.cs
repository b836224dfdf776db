// Stand-in for the Android input reachability plug-in (UnityAndroidInputReachability): src/ only names its namespace.
namespace UnityAndroidInputReachability
{
	public static class InputReachability
	{
	}
}
