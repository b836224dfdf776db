// Stand-in for 2D Toolkit (tk2dSystem): keeps the asset platform in use ("1x", "2x"...).
public class tk2dSystem
{
	private static string _currentPlatform = "";

	public static string CurrentPlatform
	{
		get { return _currentPlatform; }
		set { _currentPlatform = value ?? ""; }
	}
}
