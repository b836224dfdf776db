/*
 * Plays a timed free-spin intro in three stages (bonus banner, description texts, start text),
 * then hides itself. Awake caches the free-spin count from the model and the global voice-over
 * pack. Show starts the ShowCor coroutine, which chains DOTween fades and slides with waits. At
 * each stage TryPlayCustomSound checks inspector overrides before any default voice-over plays.
 * Hide sets the spin button text to the cached count and destroys the object when Show was asked
 * to.
 */
using DG.Tweening;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StaticFeatureStartScreenLights : StaticFeatureStartScreen
{
	public event Action OnShowDescriptionPage;

	public event Action OnShowStartPage;

	/// <summary>
	/// Inspector entry that replaces the default sound for one stage. _freeSpins only matters for
	/// the FreeSpin type, where it must equal the awarded count. _delay is passed to
	/// PlaySoundEffect.
	/// </summary>
	[Serializable]
	public class FreeSpinSounds
	{
		public enum SoundType
		{
			FreeSpin,
			DescriptionScreen,
			BonusScreen,
			StartScreen
		}

		public FCSoundClip _soundClip;

		public SoundType _type;

		public int _freeSpins;

		public float _delay;
	}

	public GameObject _startEffectParticlesParent;

	public ParticleSystem[] _startEffectParticles;

	public TextMeshProUGUI _bonusText;

	public Image _blackHaze;

	public TextMeshProUGUI _freeSpinsTotalText;

	public TextMeshProUGUI _themeNameText;

	public CanvasGroup _bodyTexts;

	public TextMeshProUGUI _startText;

	public bool _useGenericFreeSpinsMusic = true;

	public bool _useFreeGamesVoiceOvers;

	/// <summary>
	/// Seconds the description texts stay on screen before they slide out left.
	/// </summary>
	public float _descriptionDelayTime = 3.5f;

	public float _extraStartDelay;

	public FreeSpinSounds[] _customSounds;

	private int _freeGames;

	private AudioVoPack _globalVo;

	/// <summary>
	/// Set by Show; when true, Hide destroys the whole GameObject after deactivating it.
	/// </summary>
	private bool _autoDestroy;

	public void Awake()
	{
		// Read once here; ShowCor's voice-over choice and Hide's spin button text both use this
		// cached value.
		_freeGames = SlotMachine.instance._model._numFreeSpins;
		if (_freeSpinsTotalText != null)
		{
			_freeSpinsTotalText.text = _freeGames.ToString();
		}
		if (_themeNameText != null)
		{
			_themeNameText.text = SlotMachine.instance._themeConfig._name;
		}
		_globalVo = AudioPlayer.instance._globalVo;
	}

	public override void Show(bool autoDestroy = false)
	{
		base.Show();
		_autoDestroy = autoDestroy;
		base.gameObject.SetActive(value: true);
		_shown = true;
		StartCoroutine(ShowCor());
	}

	private IEnumerator ShowCor()
	{
		_bonusText.gameObject.SetActive(value: true);
		// From() makes the tween run from alpha 0 up to the current colour, so the banner fades in
		// over 0.5s.
		DOTween.ToAlpha(() => _bonusText.color, delegate(Color x)
		{
			_bonusText.color = x;
		}, 0f, 0.5f).From();
		_blackHaze.gameObject.SetActive(value: true);
		DOTween.ToAlpha(() => _blackHaze.color, delegate(Color x)
		{
			_blackHaze.color = x;
		}, 0f, 1f).From();
		// A BonusScreen override replaces the default voice-over. The generic bonus music is
		// requested only in the fallback, from the callback handed to PlaySoundEffect.
		if (!TryPlayCustomSound(FreeSpinSounds.SoundType.BonusScreen))
		{
			AudioPlayer.instance.PlaySoundEffect(_globalVo._lights_VO_bonus, 0f, 1f, null, delegate
			{
				if (_useGenericFreeSpinsMusic)
				{
					MusicController.instance.Play(AudioPlayer.instance._globalAudio._bonusMusicClip, loop: false, 0f);
				}
			});
		}
		yield return new WaitForSeconds(0.5f);
		_startEffectParticlesParent.SetActive(value: true);
		yield return new WaitForSeconds(2f);
		int totalParticles = _startEffectParticles.Length;
		for (int i = 0; i < totalParticles; i++)
		{
			// Stops new particles being emitted; particles already alive are not cleared.
			_startEffectParticles[i].enableEmission = false;
		}
		UITools.TweenTextOutLeft(_bonusText.transform);
		DOTween.ToAlpha(() => _bonusText.color, delegate(Color x)
		{
			_bonusText.color = x;
		}, 0f, 1f).OnComplete(delegate
		{
			_bonusText.gameObject.SetActive(value: false);
		});
		if (this.OnShowDescriptionPage != null)
		{
			this.OnShowDescriptionPage();
		}
		TryPlayCustomSound(FreeSpinSounds.SoundType.DescriptionScreen);
		_bodyTexts.gameObject.SetActive(value: true);
		UITools.TweenTextInFromRight(_bodyTexts.transform);
		DOTween.To(() => _bodyTexts.alpha, delegate(float x)
		{
			_bodyTexts.alpha = x;
		}, 0f, 1f).From();
		// Plays only when voice-overs are enabled. A FreeSpin override whose count matches
		// _freeGames wins. Otherwise the fixed clip for that count plays, if it exists and has
		// audio.
		if (_useFreeGamesVoiceOvers && !TryPlayCustomSound(FreeSpinSounds.SoundType.FreeSpin, _freeGames))
		{
			FCSoundClip freeGameTotalSound = GetFreeGameTotalSound(_freeGames);
			if (freeGameTotalSound != null && freeGameTotalSound._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(freeGameTotalSound);
			}
		}
		yield return new WaitForSeconds(_descriptionDelayTime);
		UITools.TweenTextOutLeft(_bodyTexts.transform);
		yield return new WaitForSeconds(_extraStartDelay);
		if (this.OnShowStartPage != null)
		{
			this.OnShowStartPage();
		}
		_startText.gameObject.SetActive(value: true);
		// Without From(), this fades the body texts out to alpha 0, then deactivates them.
		DOTween.To(() => _bodyTexts.alpha, delegate(float x)
		{
			_bodyTexts.alpha = x;
		}, 0f, 1f).OnComplete(delegate
		{
			_bodyTexts.gameObject.SetActive(value: false);
		});
		UITools.TweenTextInFromRight(_startText.transform);
		DOTween.ToAlpha(() => _startText.color, delegate(Color x)
		{
			_startText.color = x;
		}, 0f, 1f).From();
		yield return new WaitForSeconds(1f);
		if (!TryPlayCustomSound(FreeSpinSounds.SoundType.StartScreen))
		{
			AudioPlayer.instance.PlaySoundEffect(_globalVo._startVO);
		}
		DOTween.ToAlpha(() => _startText.color, delegate(Color x)
		{
			_startText.color = x;
		}, 0f, 1f);
		_startText.transform.DOScale(2f, 1f);
		// The end of the haze fade-out calls Hide, so this tween's completion ends the whole
		// sequence.
		DOTween.ToAlpha(() => _blackHaze.color, delegate(Color x)
		{
			_blackHaze.color = x;
		}, 0f, 1f).OnComplete(delegate
		{
			Hide();
		});
	}

	/// <summary>
	/// Linear scan where the first matching entry plays and returns true. Example: entries
	/// [FreeSpin/12, FreeSpin/7] with freespins 7 skip the first and play the second. The -1
	/// default only makes sense for non-FreeSpin types.
	/// </summary>
	private bool TryPlayCustomSound(FreeSpinSounds.SoundType type, int freespins = -1)
	{
		for (int i = 0; i < _customSounds.Length; i++)
		{
			if (_customSounds[i]._type != type)
			{
				continue;
			}
			if (type == FreeSpinSounds.SoundType.FreeSpin)
			{
				if (freespins != _customSounds[i]._freeSpins)
				{
					continue;
				}
			}
			AudioPlayer.instance.PlaySoundEffect(_customSounds[i]._soundClip, _customSounds[i]._delay);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only 7, 12 and 50 have clips; any other count, for example 10, logs an error and returns
	/// null, and ShowCor then plays nothing.
	/// </summary>
	private FCSoundClip GetFreeGameTotalSound(int freeGames)
	{
		switch (freeGames)
		{
		case 7:
			return _globalVo._youWon7FreeGames;
		case 12:
			return _globalVo._youWon12FreeGames;
		case 50:
			return _globalVo._youWon50FreeGames;
		default:
			Debug.LogError("StaticFreeSpinsStartScreen.GetFreeGameTotalSound: No sound file for " + freeGames + " free games!");
			return null;
		}
	}

	public override void Hide()
	{
		base.Hide();
		base.gameObject.SetActive(value: false);
		_shown = false;
		if (_autoDestroy && base.gameObject != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		SlotMachine.instance._uiManagerSlotMachine.SetSpinButtonText(_freeGames);
	}
}
