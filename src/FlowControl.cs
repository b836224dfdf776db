/// <summary>
/// Holds a single public enabled flag, true by default.
/// </summary>
public class FlowControl
{
	public bool _enabled = true;
}
