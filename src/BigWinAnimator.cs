/*
 * Base for big-win animations: In, Idle and Out are overridable coroutines that finish at once
 * here, OnSkip and OnCountUpFinished are empty hooks, and the fields hold auto-close and
 * score-animation settings.
 */
using System.Collections;
using UnityEngine;

public class BigWinAnimator : MonoBehaviour
{
	public bool _autoClose;
	public bool _animateScore = true;
	public float _autoCloseDelay = 1.0f;
	public float _bigWinAutoCloseDelay = 5.0f;
	public float _congratsAutoCloseDelay = 10.0f;

	public virtual IEnumerator In(BigWinText.CustomBigWin.Message message, Transform panel)
	{
		yield break;
	}

	public virtual IEnumerator Idle(BigWinText.CustomBigWin.Message message, Transform panel, bool userClicked)
	{
		yield break;
	}

	public virtual IEnumerator Out(BigWinText.CustomBigWin.Message message, Transform panel, float outTime)
	{
		yield break;
	}

	public virtual void OnSkip()
	{
	}

	public virtual void OnCountUpFinished()
	{
	}
}
