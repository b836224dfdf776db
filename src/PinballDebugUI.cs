using UnityEngine;

/// <summary>
/// Debug panel of the pinball scene: switches the camera between the close and overall views.
/// </summary>
public class PinballDebugUI : MonoBehaviour
{
	private PinballEnvironment _env;

	public void Init(PinballEnvironment env)
	{
		_env = env;
	}

	public void LookClose()
	{
		if (_env != null)
		{
			_env._cameras.LookClose(false);
		}
	}

	public void LookOverall()
	{
		if (_env != null)
		{
			_env._cameras.LookOverall(false);
		}
	}
}
