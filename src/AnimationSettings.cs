/*
 * Serializable bundle of animation toggles and timing values; the Header attributes group the
 * small-win and big-win fields under labelled sections in the Unity inspector.
 */
using UnityEngine;
using System;

[Serializable]
public class AnimationSettings
{
	public bool _hasBigWinBanners = true;
	public bool _hasFreeSpinSummaryBanner = true;

	public bool _hasCoinAnimations = true;
	public bool _hasCreditBalanceAnimations = true;
	public bool _hasCoinsTextAnimations = true;

	public float _paylineAnimationTime;

	[Header("Small Win")]
	public bool _smallWinCountUpRelativeToBigWin = false;
	/// <summary>
	/// The defaults keep the count-up minimum (0.25) below the maximum (1).
	/// </summary>
	public float _smallWinCountUpMax = 1;
	public float _smallWinCountUpMin = 0.25f;

	[Header("Big Win")]
	public float _bigWinAnimationTime = 10; // "BIG WIN"
	public float _megaWinAnimationTime = 15;// "MEGA WIN"
	public float _epicWinAnimationTime = 30;// "EPIC WIN"
}
