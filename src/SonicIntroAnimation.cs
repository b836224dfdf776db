using UnityEngine;

/// <summary>
/// The Sonic machine's intro run on the reel holder; it can report where its runner is.
/// </summary>
public class SonicIntroAnimation : MonoBehaviour
{
	public Transform _runnerRoot;

	public void DebugDisplayRunnerPosition()
	{
		FC.Debug.LogError("SonicIntroAnimation: intro root: " + transform.localPosition +
		                  " runner: " + (_runnerRoot != null ? _runnerRoot.localPosition.ToString() : "none"));
	}
}
