using UnityEngine;

/// <summary>
/// Base of the level-up animations. While one is on screen _shown is set, and while one that
/// blocks spinning is on screen _block is set (the slot machine refuses to spin).
/// </summary>
public class LevelUpAnimationBase : MonoBehaviour
{
	public static bool _shown;
	public static bool _block;

	public bool _blocksSpinning = true;

	protected virtual void OnEnable()
	{
		_shown = true;
		_block = _blocksSpinning;
	}

	protected virtual void OnDisable()
	{
		_shown = false;
		_block = false;
	}
}
