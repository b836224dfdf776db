using System;

/// <summary>
/// How a reel moves during one block of its spin.
/// </summary>
[Serializable]
public class ReelSpinMovementConfiguration
{
	public ReelSpinMovement _movement = ReelSpinMovement.Normal;
	public float _symbolsPerSecond = ReelController.DEFAULT_SYMBOLS_PER_SECOND;
}
