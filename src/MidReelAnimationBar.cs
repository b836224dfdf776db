/*
 * Draws a vertical progress bar that tweens toward a target fraction while cycling through
 * minigame icons. Play clamps the target, completes any running tween and then tweens the
 * _currentPercent property with HOTween. Each update rescales the bar and moves the particle
 * effect with it. On completion the effect stops at 0 or at full, and the bar resets at 0. A
 * nonzero target also plays the sprite animation and shuffles the icons for animTime seconds.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class MidReelAnimationBar : MonoBehaviour
{
	public float _currentPercent
	{
		get
		{
			return _tempReference;
		}
		set
		{
			if (_tempReference != value)
			{
				_tempReference = value;
			}
		}
	}
	
	public tk2dSpriteAnimator _animation;
	public tk2dSprite[] _minigamesSprites;
	public Transform _appearPosition;
	public ParticleSystem _progressFx;
	public tk2dTiledSprite _progress;
	
#region Internal variables
	public float _height = 312;
	public float _percent;
	private float _animationTime = 3.0f;
	
	private float _tempReference;
	private Tweener _percentTweener;
	private float _currentAnimationTime;
#endregion
	
	private bool _animatingRandomGame;
	private IEnumerator _animatingRandomGameEnumerator;

	private void Start()
	{
		// Only the first icon starts out visible.
		for (int i = 0; i < _minigamesSprites.Length; i++)
		{
			if (i != 0)
			{
				_minigamesSprites[i].gameObject.SetActive(false);
			}
		}
	}

	public void Play(float percent, float animTime)
	{
		// Targets above 1 are clamped to 1. A full bar ignores further full requests, and
		// repeating the current target does nothing.
		if (percent >= 1)
		{
			percent = 1;
		}
		
		if (_percent >= 1 && percent >= 1)
		{
			return;
		}
		
		if (percent == _percent)
		{
			return;
		}
		
		float oldPercent = _percent;
		_percent = percent;
		
		if (_percentTweener != null)
		{
			// Completing the old tween jumps it to its end, so the new tween starts from a settled
			// value.
			_percentTweener.Complete();
			_percentTweener = null;
		}
		
		if (_percent != 0)
		{
			_animation.Play();
			StartCoroutine(Stop(animTime));
			AnimateRandomGame(-1, animTime);
			
			if (_progressFx != null)
			{
				_progressFx.Play();
			}
		}
		
		// Duration scales with distance: going from 0.25 to 0.75 takes 0.5 × 3 = 1.5 s, and a full
		// bar takes 3 s.
		_currentAnimationTime = Mathf.Abs(oldPercent -_percent) * _animationTime;

		// HOTween finds the member by its name string, so renaming _currentPercent requires
		// changing this string as well.
		_percentTweener = HOTween.To(this, _currentAnimationTime,
			new TweenParms().Prop("_currentPercent", percent)
			.OnUpdate(PercentAnimUpdate)
		    .OnComplete(PercentAnimComplete)
		    .Ease(EaseType.EaseInSine)
		);
	}

	void PercentAnimUpdate()
	{
		// The y scale is fraction times _height, for example 0.5 × 312 = 156.
		_progress.transform.localScale = new Vector3(1, _currentPercent * _height, 1);
		if (_progressFx != null)
		{
			_progressFx.transform.position = _progress.transform.position + new Vector3(0, _currentPercent * _height, -45);
		}
	}

	void PercentAnimComplete()
	{
		if (_percent == 0 || _percent >= 1)
		{
			if (_progressFx != null)
			{
				_progressFx.Stop();
			}
		}
		
		if (_percent == 0)
		{
			ResetAnimation();
		}
	}

	public void ResetAnimation()
	{
		gameObject.SetActive(true);
		
		_percent = 0;		
		_currentPercent = 0;
	}

	private IEnumerator Stop(float delay)
	{
		yield return new WaitForSeconds(delay);
		_animation.StopAndResetFrame();
	}

	public void AnimateRandomGame(int finalGameType, float animTime)
	{
		// A running shuffle is stopped so that a new call restarts its timing instead of running
		// alongside it.
		if (_animatingRandomGame && _animatingRandomGameEnumerator != null)
		{
			StopCoroutine(_animatingRandomGameEnumerator);
			_animatingRandomGameEnumerator = null;
			_animatingRandomGame = false;
		}

		if (!_animatingRandomGame)
		{
			_animatingRandomGame = true;
			_animatingRandomGameEnumerator = AnimateRandomGameCor(finalGameType, animTime);
			StartCoroutine(_animatingRandomGameEnumerator);
		}
	}

	private IEnumerator AnimateRandomGameCor(int finalGameType, float animTime)
	{
		int typeToSet = 0;
		float timeSinceAnimStart = 0.0f;
		
		do
		{
			// The index starts at 1 and wraps by modulo. With 4 sprites the active icon goes 1, 2,
			// 3, 0, 1 and so on.
			typeToSet++;
			
			for (int i = 0; i < _minigamesSprites.Length; i++)
			{
				if (i == typeToSet % _minigamesSprites.Length)
				{
					_minigamesSprites[i].gameObject.SetActive(true);
				}
				else
				{
					_minigamesSprites[i].gameObject.SetActive(false);
				}
			}
			
			yield return new WaitForSeconds(0.05f);
			// Time is counted in fixed 0.05 s steps, which gives about animTime / 0.05 icon
			// changes. The do-while guarantees at least one change even when animTime is 0.
			timeSinceAnimStart = timeSinceAnimStart + 0.05f;
		}
		while (timeSinceAnimStart < animTime);
		
		_animatingRandomGame = false;
	}
}
