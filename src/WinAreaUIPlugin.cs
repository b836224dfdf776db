/// <summary>
/// The plug-in that puts a theme's win area (with its WinAreaAnimator) into the machine UI.
/// </summary>
public class WinAreaUIPlugin : UIPlugin
{
}
