/*
 * Full-screen mystery gift window with two states, chosen by the static _inCollectState before
 * showing. In collect state it counts up the current gift's coins, shows a coin fountain, and on
 * collect grants the coins, tracks the event and hides. Otherwise it shows the next gift level.
 * TryShowForCollecting enters collect state and opens the window when the player's level equals
 * the current gift level, and WillShow checks the same condition without side effects.
 */
using System.Collections;
using TMPro;
using Debug=FC.Debug;
using DG.Tweening;
using UnityEngine;


public class MysteryGiftWindow : FullScreenWindow
{
	public TextMeshProUGUI _coinAmtTxt;
	public TextMeshProUGUI _giftLevelTxt;
	public TextMeshProUGUI _instructionsTxt;

	public GameObject[]     _mysteryStateGos;
	public GameObject[]     _collectStateGos;

	public TreasurePrize    _coinPrize;

	public TextMeshProUGUI  _titleText;

	public Transform        _startCoinsTransform;



	public static bool      _finished      = false;
	public static bool      _inCollectState = false;


	float        _currentTextAmount;
	Tween        _countUpTween;
	AudioSource  _winTune;
	GameObject   _coinRain;


	protected override void BeforeShow()
	{
		// In collect state _finished stays false until the prize is given, so Advance keeps the
		// window open.
		_finished = !_inCollectState;

		for(int i = 0, n = _mysteryStateGos.Length; i < n; i++)
		{
			_mysteryStateGos[i].SetActive(!_inCollectState);
		}

		for(int i = 0, n = _collectStateGos.Length; i < n; i++)
		{
			_collectStateGos[i].SetActive(_inCollectState);
		}

		if(_inCollectState)
		{
			// Play standard/expected win/music, similar to other reward screens
			_coinAmtTxt.text      = "0";
			_currentTextAmount    = 0;
			
			_titleText.text       = "LEVEL " + MysteryGiftModel._currentGift.lvl + ". Mystery Gift Awarded!";

			// The count-up lasts 1 second without a big win sound, 2 seconds if that sound has no
			// clip, and otherwise the clip's length.
			float                 coinTime = 1.0f;

			FCSoundClip sndClip = AudioPlayer.instance._globalAudio._bigWinSound;
			if(sndClip != null)
			{
				coinTime = 2.0f;
				if(sndClip._audioClip != null)
				{
					coinTime = sndClip._audioClip.length;
					// The first two callbacks set and clear _winTune with the audio source. The
					// last one plays the coin accent end only while _winTune is set and the Lights
					// variant is on.
					AudioPlayer.instance.PlaySoundEffect(sndClip, 0, 1, (aSrc) => _winTune = aSrc, (a) => _winTune = null, 0.00f, 1f, 0, (a) => 
									{
										if(_winTune != null && GameSettings.instance._isLights)
										{
											AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd);
										}
									});
				}
			}

			_countUpTween = DOTween.To(()=> _currentTextAmount, (x)=> _currentTextAmount = x, (long)MysteryGiftModel._currentGift.coins, coinTime)
								   .OnUpdate(OnTextUpdate);

			ShowCoinFountain();
		}
		else
		{
			_giftLevelTxt.text  = MysteryGiftModel._nextGift.lvl.ToString();
			_instructionsTxt.text = string.Format("Reach Player Level {0:N0}\nto open your next Mystery Gift!", _giftLevelTxt.text);

			_titleText.text       = "Mystery Gift";
		}
	}

	void OnTextUpdate()
	{
		_coinAmtTxt.text = "<sprite=0>" + _currentTextAmount.ToString("N0");
	}

	public void CollectButtonPressed()
	{
		// Clearing _inCollectState before granting makes a repeated press return early.
		if(!_inCollectState || _inStateTransition)
			return;

		_inCollectState = false;
		
		var giftLevel = MysteryGiftModel._currentGift;

		_countUpTween.Kill(true);

		// Stop regular/final win jingle at the end:
		if(_winTune != null)
		{
			AudioPlayer.instance.FadeAudioSource(_winTune, 0.1f, 0, 0);
		}

		HideCoinFountain();

		// Classic and Lights add the coins directly. Other variants add them and spew coins toward
		// the credit display, but only when _startCoinsTransform is set.
		if(GameSettings.instance._isClassic || GameSettings.instance._isLights)
		{
			Brain.instance._credits.AddCredits(giftLevel.coins, true, CreditBalanceModel.Giver.Other, 0, true);
		}
		else if(_startCoinsTransform != null)
		{
			Brain.instance._credits.AddCredits(giftLevel.coins, false, CreditBalanceModel.Giver.SlotMachineWin, 0, false);
			SpewManager.instance.SpewCoinsLoop(1.0f, _startCoinsTransform, Vector3.zero, CreditBalance.instanceTotalCredits, Vector3.zero, giftLevel.coins);
		}

		Debug.LogFormat("MysteryGift: granting reward. {0}", MysteryGiftModel._nextGift);


		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.feature, TrackingEventType.mystery_gift)
		{
			coin_source = (ulong)_coinPrize._quantity,
		}, true);

		OnGivenPrize();
	}

	IEnumerator HideAfterDelay()
	{
		yield return new WaitForSeconds(1.0f);
		OnGivenPrize();
	}

	void OnGivenPrize()
	{
		_finished = true;
		Hide();
	}

	/// <summary>
	/// In collect state a confirm collects the prize. Otherwise Advance returns whether the window
	/// is still unfinished.
	/// </summary>
	protected override bool Advance()
	{
		if(_inCollectState)
		{
			CollectButtonPressed();
			return true;
		}

		return !_finished;
	}


	public static bool WillShow()
	{
		if(GameSettings.instance._footprint.mysteryGiftWindow.IsNotEmpty())
		{
			if((int)DataPersister.instance._data.xpLevel == MysteryGiftModel._currentGift.lvl)
			{
				return true;
			}
		}

		return false;
	}

	internal static bool TryShowForCollecting()
	{
		if(GameSettings.instance._footprint.mysteryGiftWindow.IsNotEmpty())
		{
			if((int)DataPersister.instance._data.xpLevel == MysteryGiftModel._currentGift.lvl)
			{
				_inCollectState = true;
				_finished       = false;

				Debug.LogFormat("MysteryGift: opening window for collection. {0}", MysteryGiftModel._nextGift);

				UiManager.instance.MysteryGiftButtonPressed();

				return true;
			}
		}

		return false;
	}

	void ShowCoinFountain()
	{
		GameObject coinRainPrfb = Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;
		if(coinRainPrfb != null)
		{
			_coinRain = Instantiate(coinRainPrfb);
			_coinRain.transform.position = new Vector3(transform.position.x, 0, 0);
		}
	}

	void HideCoinFountain()
	{
		if(_coinRain != null)
		{
			Destroy(_coinRain);
		}
	}
}
