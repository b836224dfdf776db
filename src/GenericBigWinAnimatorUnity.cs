/*
 * Shows a win popup through a Unity Animator for three kinds of message: a big win, the start of
 * free spins, or any other source, which is treated as congratulations. In first calls Reset to
 * hide every root and then sets up the branch that matches the message. The big-win branch can run
 * BigWinTimingCor, which steps through the win tiers, plays hit sounds, fires Continue, fades the
 * music and may skip on its own. Out fires Close and then waits until an animation event calls
 * SetAnimComplete. OnSkip only has an effect before Out begins, because both read the flags that
 * In resets.
 */
using System.Collections;
using UnityEngine;

public class GenericBigWinAnimatorUnity : BigWinAnimator
{
	/// <summary>
	/// One inspector entry that links a free-spin count and a retrigger flag to the image shown for
	/// that pair.
	/// </summary>
	[System.Serializable]
	public class FreeSpinNumberText
	{
		public int _freeSpins;
		public bool _isRetrigger;
		public GameObject _image;
	}

	/// <summary>
	/// Seconds added to every tier's configured time in BigWinTimingCor. For example, a tier timing
	/// of 2 gives a wait of 3 seconds at the default value.
	/// </summary>
	[SerializeField] private float _transitionDuration = 1f;

	/// <summary>
	/// When true, congratulations is shown only by activating _congratsRoot, with no animator bool
	/// and no Start trigger. Reset then also leaves IsCongratulations untouched.
	/// </summary>
	[SerializeField] private bool _congratsIsGeneric = true;

	//-------------------------------------------------------------------------

	[Header("UI")]
	public GameObject _coinBox;
	public GameObject _startButton;

	[Header("Texts")]
	public GameObject _bigWinTextsRoot;
	public GameObject _freeSpinsRoot;
	public GameObject _congratsRoot;

	[Header("Free Spins")]
	public FreeSpinNumberText[] _freeSpinNumberTexts;
	public GameObject _normalFreeSpins;
	public GameObject _retrigger;

	[Header("Animator")]
	public Animator _animator;
	[SerializeField] private bool _useStartTrigger;
	[SerializeField] private bool _useBigWinAnimationTimings;

	[Header("Sounds")]
	[SerializeField] private bool _useBigWinMusic;
	[SerializeField] private bool _useBigWinHitSFX;
	[SerializeField] private FCSoundClip _bigWinMusic;
	[SerializeField] private FCSoundClip _bigWinEndingSFX;
	[SerializeField] private FCSoundClip _bigWinHitFinalSFX;
	[SerializeField] private FCSoundClip _bigWinCloseSFX;

	/// <summary>
	/// Kept so that Reset can hide the image that SetFreeSpinsText enabled for the previous popup.
	/// </summary>
	private GameObject _activeFreeSpinsNumber;

	/// <summary>
	/// Set only by SetAnimComplete. Out waits on it, and In clears it.
	/// </summary>
	private bool _hideAnimComplete;
	/// <summary>
	/// Set by Out so that OnSkip stops firing Skip once the close has begun.
	/// </summary>
	private bool _hideStarted;
	/// <summary>
	/// Filled by the PlaySoundEffect creation callback so the music can be faded later. It is null
	/// when no music was started.
	/// </summary>
	private AudioSource _bigWinMusicSource;

	private readonly int ANIM_HASH_BIGWINTYPE = Animator.StringToHash("BigWinType");
	private readonly int ANIM_HASH_ISFREESPINS = Animator.StringToHash("IsFreeSpins");
	private readonly int ANIM_HASH_ISCONGRATULATIONS = Animator.StringToHash("IsCongratulations");

	private readonly int ANIM_HASH_CLOSE = Animator.StringToHash("Close");
	private readonly int ANIM_HASH_SKIP = Animator.StringToHash("Skip");
	private readonly int ANIM_HASH_CONTINUE = Animator.StringToHash("Continue");

	private readonly int ANIM_HASH_START = Animator.StringToHash("Start");

	/// <summary>
	/// Non-null while the tier sequence runs. It is set back to null only in OnSkip, so In's wait
	/// loop ends when a skip happens.
	/// </summary>
	private Coroutine _bigWinTimingCor;

	private SlotMachineThemeConfig _themeConfig;

	//-------------------------------------------------------------------------

	private void Awake()
	{
		// Awake needs SlotMachine.instance and its model to exist already.
		_themeConfig = SlotMachine.instance._model._themeConfig;
	}

	public override IEnumerator In(BigWinText.CustomBigWin.Message msg, Transform bigWinT)
	{
		// Hides everything left over from the previous popup before the new branch turns on its
		// own objects.
		Reset();

		_hideStarted = false;
		_hideAnimComplete = false;

		if (msg._source == BigWinText.CustomBigWin.Message.Source.Win)
		{
			_bigWinTextsRoot.SetActive(true);

			if (_useBigWinMusic && FCSoundClip.IsValid(_bigWinMusic))
			{
				AudioPlayer.instance.PlaySoundEffect(_bigWinMusic, fadeIn:0f, callbackOnCreation: (src) => {
					_bigWinMusicSource = src;
				}, group:AudioPlayer.SoundGroup.Important);
			}

			// The integer tier picks the animator state and also sets how many steps
			// BigWinTimingCor takes.
			_animator.SetInteger(ANIM_HASH_BIGWINTYPE, msg._bigWinType);

			if (_useStartTrigger)
			{
				_animator.SetTrigger(ANIM_HASH_START);
			}

			if (_useBigWinAnimationTimings)
			{
				// In keeps yielding until OnSkip clears _bigWinTimingCor, either from the player
				// or from the auto-close at the end of the coroutine.
				_bigWinTimingCor = StartCoroutine(BigWinTimingCor(msg));

				while (_bigWinTimingCor != null)
				{
					yield return null;
				}
			}
		}
		else if (msg._source == BigWinText.CustomBigWin.Message.Source.FreeSpinsStart)
		{
			_freeSpinsRoot.SetActive(true);
			_coinBox.SetActive(false);

			bool wonMoreFS = SlotMachine.instance.WonMoreFreeSpins();

			// A retrigger shows only the retrigger art. A first award shows the normal art and the
			// start button.
			if (wonMoreFS)
				_retrigger.SetActive(true);
			else
			{
				if (_normalFreeSpins != null)
					_normalFreeSpins.SetActive(true);
				_startButton.SetActive(true);
			}

			SetFreeSpinsText(SlotMachine.instance._lastSpinResultSummary._freeSpins, wonMoreFS);

			_animator.SetBool(ANIM_HASH_ISFREESPINS, true);

			if (_useStartTrigger)
			{
				_animator.SetTrigger(ANIM_HASH_START);
			}
		}
		else
		{
			// Plays the theme's clip at index 0 even when _useBigWinMusic is false. The source is
			// stored so that Out can stop it.
			AudioPlayer.instance.PlaySoundEffect(SlotMachine.instance._model._themeConfig.GetBigWinSoundClip(0), fadeIn: 0f, callbackOnCreation: (src) => {
				_bigWinMusicSource = src;
			}, group: AudioPlayer.SoundGroup.Important);

			if (_congratsIsGeneric)
			{
				_congratsRoot.SetActive(true);
			}
			else
			{
				_animator.SetBool(ANIM_HASH_ISCONGRATULATIONS, true);
				if (_useStartTrigger)
				{
					_animator.SetTrigger(ANIM_HASH_START);
				}
			}
		}
	}

	private IEnumerator BigWinTimingCor(BigWinText.CustomBigWin.Message msg)
	{
		float[] animationTimings = _themeConfig.GetBigWinAnimationTimings(msg._bigWinType);

		if (animationTimings != null && animationTimings.Length > 0)
		{
			// Runs _bigWinType + 1 steps and reads animationTimings[i], so the array must be
			// longer than the tier number. For tier 2, steps 0 and 1 play the theme hit clips 0
			// and 1, and step 2 plays _bigWinHitFinalSFX.
			for (int i = 0; i <= msg._bigWinType; ++i)
			{
				if (_useBigWinHitSFX)
				{
					FCSoundClip clip = null;

					if (i == msg._bigWinType)
					{
						clip = _bigWinHitFinalSFX;
					}
					else
					{
						clip = _themeConfig.GetBigWinHitClip(i);
					}

					if (FCSoundClip.IsValid(clip))
					{
						AudioPlayer.instance.PlaySoundEffect(clip, group: AudioPlayer.SoundGroup.Important);
					}
				}

				yield return new WaitForSeconds(animationTimings[i] + _transitionDuration);
				_animator.SetTrigger(ANIM_HASH_CONTINUE);
			}
		}

		if (_useBigWinMusic && FCSoundClip.IsValid(_bigWinEndingSFX))
		{
			AudioPlayer.instance.PlaySoundEffect(_bigWinEndingSFX, group: AudioPlayer.SoundGroup.Important);
		}

		//end music slightly early
		yield return new WaitForSeconds(0.1f);

		// Fades the music over 0.1 s and drops the reference, so Out will not stop it again or
		// replay the ending sound.
		if (_useBigWinMusic && _bigWinMusicSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, fadeOut: 0.1f, stopWhenAtZero: true);
			_bigWinMusicSource = null;
		}

		//auto close big win?
		if (SlotMachine.instance._isAutoSpinning || SlotMachine.instance._isFreeSpinningOrWonFreeSpins)
		{
			// A delay of zero turns off auto-close. OnSkip then fires Skip and stops this
			// coroutine, which also releases In.
			if (_bigWinAutoCloseDelay != 0)
			{
				yield return new WaitForSeconds(_bigWinAutoCloseDelay);
				OnSkip();
			}
		}
	}

	public override IEnumerator Out(BigWinText.CustomBigWin.Message msg, Transform bigWinT, float animTime)
	{
		_hideStarted = true;

		// Clears any Skip trigger still pending so that it cannot act after Close.
		_animator.ResetTrigger(ANIM_HASH_SKIP);
		_animator.SetTrigger(ANIM_HASH_CLOSE);

		if (FCSoundClip.IsValid(_bigWinCloseSFX))
		{
			AudioPlayer.instance.PlaySoundEffect(_bigWinCloseSFX, group: AudioPlayer.SoundGroup.Important);
		}

		// Finishes only after the hide animation calls SetAnimComplete. If that event never fires,
		// Out never completes.
		while (!_hideAnimComplete)
			yield return null;

		// Reached when music is still playing, for example a big win without timings or
		// congratulations. The music is cut with no fade, and the ending sound plays.
		if (_bigWinMusicSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, fadeOut: 0f, stopWhenAtZero: true);
			_bigWinMusicSource = null;

			if (FCSoundClip.IsValid(_bigWinEndingSFX))
			{
				AudioPlayer.instance.PlaySoundEffect(_bigWinEndingSFX, group: AudioPlayer.SoundGroup.Important);
			}
		}
	}

	private void SetFreeSpinsText(int freeSpins, bool retrigger)
	{
		if (_freeSpinNumberTexts == null || _freeSpinNumberTexts.Length == 0)
		{
			return;
		}

		int count = _freeSpinNumberTexts.Length;

		for (int i = 0; i < count; ++i)
		{
			// The first entry matching both the count and the flag wins. If nothing matches, no
			// image is shown and _activeFreeSpinsNumber stays null after Reset.
			if (_freeSpinNumberTexts[i]._freeSpins == freeSpins && _freeSpinNumberTexts[i]._isRetrigger == retrigger)
			{
				_activeFreeSpinsNumber = _freeSpinNumberTexts[i]._image;

				if (_activeFreeSpinsNumber != null)
				{
					_activeFreeSpinsNumber.SetActive(true);
				}
				else
				{
					ZENLANIX.Debug.LogWarning("GenericBigWinAnimatorUnity: SetFreeSpinsText - No gameobject assigned to _activeFreeSpinsNumber");
				}

				return;
			}
		}
	}

	private void Reset()
	{
		_animator.SetBool(ANIM_HASH_ISFREESPINS, false);

		if (!_congratsIsGeneric)
		{
			_animator.SetBool(ANIM_HASH_ISCONGRATULATIONS, false);
		}

		_bigWinTextsRoot.SetActive(false);
		_freeSpinsRoot.SetActive(false);
		_congratsRoot.SetActive(false);
		_coinBox.SetActive(true);
		_startButton.SetActive(false);

		if (_activeFreeSpinsNumber != null)
		{
			_activeFreeSpinsNumber.SetActive(false);
			_activeFreeSpinsNumber = null;
		}

		if (_normalFreeSpins != null)
			_normalFreeSpins.SetActive(false);
		// Unlike _normalFreeSpins, _retrigger is used without a null check, so it must be
		// assigned.
		_retrigger.SetActive(false);
	}

	/// <summary>
	/// Called on a frame event to let us know the animation for the hide is complete
	/// </summary>
	public void SetAnimComplete()
	{
		_hideAnimComplete = true;
	}

	public override void OnSkip()
	{
		// The base handling runs even after the hide has started. Only the Skip trigger and the
		// coroutine stop depend on _hideStarted.
		base.OnSkip();

		if (!_hideStarted)
		{
			_animator.SetTrigger(ANIM_HASH_SKIP);

			if (_bigWinTimingCor != null)
			{
				StopCoroutine(_bigWinTimingCor);
				_bigWinTimingCor = null;
			}
		}
	}
}
