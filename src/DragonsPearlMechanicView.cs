/*
 * Runs a respin bonus over the slot reels after a spin whose mechanic has respin results. Each
 * visible position not already holding a jackpot symbol gets its own single-symbol overlay reel.
 * When bonus reels were used, every visible position gets one. The overlays spin in rounds under a
 * counter that drops each round and resets to three whenever jackpot symbols land. InitReels, run
 * when machine setup completes, builds the [reel][row] grid of overlays and landing effects that
 * DoRespins and the reel-stop callbacks index. DoRespins then shows the grand jackpot banner when
 * flagged, spins multiplier jackpots on jackpot-only strips, and sends a trail from each jackpot
 * symbol that adds its prize to the last-win balance.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DragonsPearlMechanicView : MonoBehaviour
{
	/// <summary>
	/// Value the respin counter starts at, and is reset to whenever a round lands at least one
	/// jackpot symbol.
	/// </summary>
	private const int RESPIN_START_COUNT = 3;

	[Header("SFX")]
	public FCSoundClip _respinStartSound;
	public FCSoundClip _jpSymbolLand;
	public FCSoundClip _multiplierRespinStart;
	public FCSoundClip _multiplierRespinSpin;
	public FCSoundClip _multiplierRespinEnd;
	public FCSoundClip _multiplierActivate;
	public FCSoundClip _multiplierMultiply;
	public FCSoundClip _jpTrail;
	public FCSoundClip _jpTrailExplode;

	public FCSoundClip _respinRecharge;
	public FCMusicClip _respinBGM;

	/// <summary>
	/// When true, the multiplier respin start sound waits until after the activate and multiply
	/// sounds; otherwise it plays alongside the multiplier start animations.
	/// </summary>
	public bool _playMultiplierRespinStartAfterMultiplierActivate;
	/// <summary>
	/// Source of the multiplier respin start sound, captured through the play callback so it can be
	/// faded out once the multiplier spins finish.
	/// </summary>
	AudioSource _multiplierRespinStartSource;

	public float _afterRespinStartSoundDelay;

	public ReelsConfigAsset _reelConfig;
	public ReelSymbol _symbolPrefab;
	/// <summary>
	/// Base number of symbols each respin overlay scrolls; together with _spinTime it sets the
	/// per-symbol time used for staggering.
	/// </summary>
	public int _numSymbolsToSpin;
	public float _spinTime;
	public float _spinDelay;
	public AnimationCurve _spinCurve;
	/// <summary>
	/// Extra symbols added for each reel already started in a round, so later reels stop later.
	/// </summary>
	public int _spinAddSymbols;
	public float _timeBetweenJpCollects;

	public int _numMultiplierSymbolsToSpin;

	public RespinJpLandVfx _jackpotSymbolVfx;
	public DragonsPearlJpMultiplierVfx _multiplierVfx;
	public GameObject _trailStartVfx;
	public GameObject _trailVfx;
	/// <summary>
	/// Indexed by reel id in TrailToCoinBox, so it needs at least one entry per reel.
	/// </summary>
	public FloatRange[] _trailPowerRange;
	public GameObject _messageBarVfxPrefab;
	public Image _messageBarImage;
	public CustomSingleSymbolReelJackpotBanner _grandJackpot;

	public Action OnRespinsStart;
	public Action OnRespinsEnd;

	/// <summary>
	/// When true, the jackpot banner is parented to the respin UI jackpot root and centred there.
	/// </summary>
	public bool _reparentJackpot = true;

	/// <summary>
	/// When true, DoRespins waits until the jackpot banner object is destroyed before continuing.
	/// </summary>
	public bool _jackpotWaitsForInput;
	public bool _useFreespinEffects;
	public bool _playSymbolSpecialAnimations;
	public float _symbolWinAnimationDuration = 2f;
	/// <summary>
	/// Symbol values whose overlay is hidden on landing, so the underlying symbol shows through,
	/// darkened, instead.
	/// </summary>
	public SymbolValue[] _oversizedSymbols;
	/// <summary>
	/// Overlays hidden by CheckForOversizedSymbols; they are restored and undarkened at the start
	/// of the next respin round.
	/// </summary>
	List<ReelControllerSingleSymbol> _oversizedSymbolReels;
	/// <summary>
	/// Symbols playing their special animation, collected so the win animation and the reset can be
	/// applied to all of them at the end.
	/// </summary>
	List<ReelSymbol> _animatedSymbols = new List<ReelSymbol>();
	DarkSymbolsWhenNotInPaylines _dark;

	OrderedReels _respinBase;
	OrderedReels _respinBonus;

	SlotMachine _sm;
	DragonsPearlMechanic _mechanic;
	/// <summary>
	/// Overlay reels indexed [reel][row], built by InitReels; null until machine setup completes.
	/// </summary>
	ReelControllerSingleSymbol[][] _reels;
	/// <summary>
	/// Landing effects with the same [reel][row] layout as _reels.
	/// </summary>
	RespinJpLandVfx[][] _vfx;
	SkeletonAnimation _messageBarSpineVfx;
	GameObject _messageBarVfxParticle;
	FCSoundClip _reelStart;
	FCSoundClip _reelStop;
	float _reelSoundVolume;
	/// <summary>
	/// Set after a round that lands jackpots; the next UpdateRespinText call plays the message bar
	/// flash and clears it.
	/// </summary>
	bool _doMessageBarVfx;
	Image _leftMessageBar;
	Image _rightMessageBar;
	FreeSpinsStartFlow _fsStart;
	WinBoxAnimationView _winBoxAnimation;

	/// <summary>
	/// Subscribes InitReels to setup completion because the overlay grid depends on the final reel
	/// layout, and resolves the reel start and stop sounds.
	/// </summary>
	void Awake()
	{
		_sm = SlotMachine.instance;
		_mechanic = _sm._model.GetCustomMechanics<DragonsPearlMechanic>();
		_respinBase = _sm._model._symbolCollectionManagerModel.GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType.special_reel_2);
		_respinBonus = _sm._model._symbolCollectionManagerModel.GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType.special_reel_3);
		ReelManagerView.instance.OnMachineSetupComplete += InitReels;
		_sm._model._symbolCollectionManagerModel._usingBlankSymbols = false;
		if (_sm._themeConfig._reelStart != null && _sm._themeConfig._reelStart._audioClip != null)
		{
			_reelStart = _sm._themeConfig._reelStart;
		}
		else
		{
			_reelStart = AudioPlayer.instance._globalAudio._defaultReelStart;
		}

		var sfxOverride = _sm._themeConfig._sfxOverrides;
		if (sfxOverride != null && sfxOverride.Length > 0)
		{
			// The loop does not break, so if several overrides target the normal reel stop, the
			// last one wins; with none, the global default below is used.
			for (int i = 0, n = sfxOverride.Length; i < n; i++)
			{
				if (sfxOverride[i].sfx == ReelSpinSFX.NormalReelStop)
				{
					_reelStop = sfxOverride[i].clip;
				}
			}
		}

		if (_reelStop == null)
		{
			_reelStop = AudioPlayer.instance._globalAudio._lights_normal_stop;
		}

		_reelSoundVolume = GameSettings.instance._soundSettings._reelStopVolume;
		_oversizedSymbolReels = new List<ReelControllerSingleSymbol>();
		_dark = GetComponent<DarkSymbolsWhenNotInPaylines>();
		_winBoxAnimation = SlotMachine.instance._uiManagerSlotMachine._winBoxAnimation;
	}

	void OnDestroy()
	{
		// The flash bars are destroyed explicitly because SetupMessageBar parents them under the
		// UI message bar roots, not under this object.
		ReelManagerView.instance.OnMachineSetupComplete -= InitReels;
		Destroy(_leftMessageBar.gameObject);
		Destroy(_rightMessageBar.gameObject);
	}

	void UpdateInfoText(string newText)
	{
		InformationMessages.instance.ShowCustomMessage(newText);
	}

	/// <summary>
	/// Builds "N respin(s) remaining": only a count of exactly 1 drops the s, so 0 reads "0 respins
	/// remaining".
	/// </summary>
	void UpdateRespinText(int count)
	{
		string text = "respin";
		if (count != 1)
		{
			text += "s";
		}

		UpdateInfoText(count + " " + text + " remaining");

		// The flash runs once per jackpot landing, because the flag is set after a landing round
		// and cleared here.
		if (_doMessageBarVfx)
		{
			if (FCSoundClip.IsValid(_respinRecharge))
			{
				AudioPlayer.instance.PlaySoundEffect(_respinRecharge, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			if (_messageBarSpineVfx != null)
			{
				SkeletonAnimation.PlayAnimation(_messageBarSpineVfx, true);
			}
			else
			{
				_messageBarVfxParticle.gameObject.SetActive(true);
			}

			_winBoxAnimation.PlayWinboxVFX();

			// Each bar fades in over 0.2 s, holds for 0.4 s and fades out over 0.25 s, 0.85 s in
			// all.
			DOTween.Sequence().Append(_leftMessageBar.DOFade(1f, 0.2f)).AppendInterval(0.4f).Append(_leftMessageBar.DOFade(0f, 0.25f));
			DOTween.Sequence().Append(_rightMessageBar.DOFade(1f, 0.2f)).AppendInterval(0.4f).Append(_rightMessageBar.DOFade(0f, 0.25f));
			_doMessageBarVfx = false;
		}
	}

	/// <summary>
	/// False when the mechanic has no respin result list or it is empty; DoRespins reads the same
	/// list to drive its rounds.
	/// </summary>
	public bool ShouldDoRespin()
	{
		return _mechanic._respinResults != null && _mechanic._respinResults.Count > 0;
	}

	/// <summary>
	/// Runs the whole feature in order: start sound and music, respin rounds, grand jackpot banner,
	/// multiplier spins, jackpot collection, symbol win animations, then music and UI restore. It
	/// needs InitReels to have built _reels and _vfx first. The start sound and its delay are
	/// skipped when bonus reels were used.
	/// </summary>
	public IEnumerator DoRespins()
	{
		if (OnRespinsStart != null)
		{
			OnRespinsStart();
		}

		if (_mechanic._usedBonusReels == false)
		{
			AudioPlayer.instance.PlaySoundEffect(_respinStartSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			yield return new WaitForSeconds(_afterRespinStartSoundDelay);
		}

		SlotMachine.instance._uiManagerSlotMachine.SetFeatureActive(true);

		// Free-spin style effects are used only when not already in free spins, and this captured
		// value later decides how the ending is restored.
		bool inFreeSpins = _sm._inFreeSpinModeOrWonFreeSpins;
		if (_useFreespinEffects && !inFreeSpins)
		{
			if (_fsStart == null)
			{
				var flow = Core.Get<SlotMachineFlow>();
				_fsStart = flow.GetMechanics<FreeSpinsStartFlow>();
				_fsStart.Init(flow);
			}

			_sm._inFreeSpinModeVfx = true;
			_sm.EmitOnStartFreeSpins(_sm._model._numFreeSpins);

			if (_respinBGM != null)
			{
				MusicController.instance.SetFreeSpinsMusic(_respinBGM);
				MusicController.instance.PlayFreeSpinsMusic();
			}
		}
		else
		{
			if (_respinBGM != null)
			{
				MusicController.instance.Play(_respinBGM);
			}
		}

		// Sets up the first round: off-row symbols are hidden, and each other symbol gets its
		// overlay shown and queued to spin. Jackpot symbols on base reels are the exception; they
		// stay and get their landing effect. The callback's row index is offset by one from the
		// grid, hence s - 1.
		_oversizedSymbolReels.Clear();
		List<ReelControllerSingleSymbol> spinningReels = new List<ReelControllerSingleSymbol>();
		ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
		{
			// Hide symbols off reels
			if (symbol._SymbolVisibleId < 0 || symbol._SymbolVisibleId >= _reels[0].Length)
			{
				symbol._SymbolRoot.gameObject.SetActive(false);
				var sym = (ReelSymbol2D)symbol;
				return;
			}

			if (_mechanic._usedBonusReels || symbol._SymbolValue != SymbolValue.Jackpot_Symbol)
			{
				var reel = _reels[reelId][s - 1];
				reel.Show(symbol as ReelSymbol2D);
				spinningReels.Add(reel);
				CheckForOversizedSymbols(reel, symbol._SymbolValue);
			}
			else
			{
				_vfx[reelId][s - 1].Show();

				if (_playSymbolSpecialAnimations)
				{
					ReelSymbol2D reelSymbol = (ReelSymbol2D)symbol;
					_animatedSymbols.Add(symbol);
					reelSymbol._symbolAnimation.PlaySpecialAnimation1(symbol);
					reelSymbol._symbolAnimation.SetMaskIdToReel(reelId);
				}
			}
		}, true);

		// Each result is the number of jackpot symbols landing in one round; their positions are
		// consumed in order from _respinPositions through posIndex across all rounds.
		List<int> results = _mechanic._respinResults;
		int resultIndex = 0;
		int posIndex = 0;
		int respinCountVisual = RESPIN_START_COUNT;

		_sm._uiManagerSlotMachine.SetInformationMessagesAlpha(1f);
		// Seconds per scrolled symbol, e.g. a _spinTime of 2 with 20 symbols gives 0.1 s.
		float spinSpeed = _spinTime / _numSymbolsToSpin;
		// Rounds continue while any overlay is still spinning and results remain; a round with 0
		// landing jackpots only counts down.
		while (spinningReels.Count > 0 && resultIndex < results.Count)
		{
			UpdateRespinText(respinCountVisual);

			int numJpSymbols = results[resultIndex++];
			HashSet<ReelControllerSingleSymbol> landingReels = new HashSet<ReelControllerSingleSymbol>();
			// Positions are consumed until numJpSymbols distinct reels are found, so a repeated
			// position uses up an entry without counting; with 0, nothing is consumed.
			while (landingReels.Count < numJpSymbols)
			{
				SymbolPosition jpSymbol = _mechanic._respinPositions[posIndex++];
				ReelControllerSingleSymbol reel = _reels[jpSymbol._reel][jpSymbol._position];

				if (landingReels.Contains(reel) == false)
				{
					landingReels.Add(reel);
				}
			}

			yield return new WaitForSeconds(_spinDelay);

			// The counter shows its value before the spin, then drops by one as the spin starts,
			// e.g. 3 then 2.
			respinCountVisual--;
			UpdateRespinText(respinCountVisual);

			// Oversized symbols that landed last round get their overlay back, and the underlying
			// symbol undarkened, before spinning again.
			for (int i = 0, n = _oversizedSymbolReels.Count; i < n; i++)
			{
				_oversizedSymbolReels[i].ShowNoClear();
				_dark.ResetSymbol(_oversizedSymbolReels[i]._viewSymbol);
			}

			_oversizedSymbolReels.Clear();

			int numSpinningReels = 0;
			float lastSpinTime = 0;

			for (int i = 0; i < spinningReels.Count; i++)
			{
				var reel = spinningReels[i];
				reel.SetReelStrip((_mechanic._usedBonusReels ? _respinBonus : _respinBase)._symbols[0].ToArray());
				bool landing = landingReels.Contains(reel);

				// Staggering example: at 0.1 s per symbol, with 20 base symbols and
				// _spinAddSymbols of 3, the third reel (numSpinningReels 2) scrolls 26 symbols
				// over _spinTime + 0.6 s.
				int extraSymbols = numSpinningReels * _spinAddSymbols;
				int symbolCount = _numSymbolsToSpin + extraSymbols;
				float spinTime = _spinTime + spinSpeed * extraSymbols;

				// In the final round, reels not landing a jackpot stop at the strip positions
				// recorded by the mechanic; otherwise the reel is given the jackpot target and
				// whether it should land on it.
				if (landing == false && resultIndex == results.Count)
				{
					int stopPosition = _mechanic._respinReelStripPositions[new SymbolPosition(reel._viewSymbol._ReelId, reel._viewSymbol._SymbolVisibleId)];
					reel.DoSpin(symbolCount, spinTime, _spinCurve, stopPosition, RespinOnReelStop);
				}
				else
				{
					reel.DoSpin(symbolCount, spinTime, _spinCurve, SymbolValue.Jackpot_Symbol, landing, RespinOnReelStop);
				}

				numSpinningReels++;
				lastSpinTime = spinTime;
			}

			AudioPlayer.instance.PlaySoundEffect(_reelStart, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			// lastSpinTime is the last reel's time, which is the longest when _spinAddSymbols is
			// not negative, so every reel has stopped and run RespinOnReelStop before continuing.
			yield return new WaitForSeconds(lastSpinTime);

			// Any jackpot landing resets the counter to three and arms the message bar flash shown
			// at the start of the next round.
			if (numJpSymbols > 0)
			{
				respinCountVisual = RESPIN_START_COUNT;

				_doMessageBarVfx = true;
			}

			yield return null;

			// Reels that landed a jackpot drop out of later rounds.
			foreach (var landingSymbol in landingReels)
			{
				spinningReels.Remove(landingSymbol);
			}
		}

		// Hide remaining reels if any
		for (int i = spinningReels.Count - 1; i >= 0; i--)
		{
			var reel = spinningReels[i];
			reel.SaveAndHide();
			spinningReels.Remove(reel);
		}

		yield return new WaitForSeconds(1f);

		List<DragonsPearlJackpotSymbol> jpSymbolsWithMultiplier = new List<DragonsPearlJackpotSymbol>();
		List<ReelControllerSingleSymbol> multiplierReels = new List<ReelControllerSingleSymbol>();
		List<ReelSymbol2D> multiplierSymbols = new List<ReelSymbol2D>();
		// Gathers jackpot symbols carrying a multiplier, with their overlays and symbols, into
		// three parallel lists sharing one index; every jackpot symbol is also set to ignore
		// animation and darkening.
		ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
		{
			if (symbol._SymbolValue == SymbolValue.Jackpot_Symbol)
			{
				symbol.SetIgnoreAnimation(true);
				symbol.SetIgnoreDarken(true);

				DragonsPearlJackpotSymbol jpSymbol = (symbol as ReelSymbol2D)._symbolAnimation.GetComponent<DragonsPearlJackpotSymbol>();
				if (jpSymbol.HasMultiplier())
				{
					jpSymbolsWithMultiplier.Add(jpSymbol);
					multiplierReels.Add(_reels[reelId][s - 1]);
					multiplierSymbols.Add(symbol as ReelSymbol2D);
				}
			}
		});

		// The last-win balance is reset so the trails from TrailToCoinBox count up from zero.
		InformationMessages.instance.ForceLastWinCountUp(false);
		CreditBalance.instanceLastWin.Reset();

		// The grand jackpot banner appears only when the spin summary's DP_JACKPOT flag is true,
		// with the info message hidden meanwhile.
		if (_sm._model._currentSpinResultSummary.GetMechanicData<bool>("DP_JACKPOT"))
		{
			//JACKPOT
			_sm._uiManagerSlotMachine.SetInformationMessagesAlpha(0f);
			var jpAnim = Instantiate(_grandJackpot);
			if (_reparentJackpot)
			{
				jpAnim.transform.SetParent(RespinsUi._jackpotRoot);
				jpAnim.transform.localPosition = Vector3.zero;
			}
			yield return StartCoroutine(jpAnim.PlayAnimationCor());

			if (_jackpotWaitsForInput)
			{
				// A destroyed Unity object compares equal to null, so this waits until the banner
				// removes itself.
				while (jpAnim != null)
				{
					yield return null;
				}
			}

			_sm._uiManagerSlotMachine.SetInformationMessagesAlpha(1f);
		}

		if (jpSymbolsWithMultiplier.Count > 0)
		{
			float multiplierDelay = 0f;
			List<DragonsPearlJpMultiplierVfx> multiplierVfxList = new List<DragonsPearlJpMultiplierVfx>();
			// multiplierDelay ends up as the start animation length of the last effect created.
			for (int i = 0, n = jpSymbolsWithMultiplier.Count; i < n; i++)
			{
				DragonsPearlJackpotSymbol jpSymbol = jpSymbolsWithMultiplier[i];
				jpSymbol.HideMultiplier();

				DragonsPearlJpMultiplierVfx multiplierVfx = Instantiate<DragonsPearlJpMultiplierVfx>(_multiplierVfx);
				multiplierVfx.Init(jpSymbol);
				multiplierDelay = multiplierVfx.PlayStartAnim();
				multiplierVfxList.Add(multiplierVfx);
			}

			if (_playMultiplierRespinStartAfterMultiplierActivate == false && FCSoundClip.IsValid(_multiplierRespinStart))
			{
				AudioPlayer.instance.PlaySoundEffect(_multiplierRespinStart, 0f, _reelSoundVolume, (src) =>
				{
					_multiplierRespinStartSource = src;
				}, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			if (FCSoundClip.IsValid(_multiplierActivate))
			{
				AudioPlayer.instance.PlaySoundEffect(_multiplierActivate, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			yield return new WaitForSeconds(multiplierDelay);

			if (FCSoundClip.IsValid(_multiplierMultiply))
			{
				AudioPlayer.instance.PlaySoundEffect(_multiplierMultiply, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			yield return new WaitForSeconds(1f);

			if (_playMultiplierRespinStartAfterMultiplierActivate && FCSoundClip.IsValid(_multiplierRespinStart))
			{
				AudioPlayer.instance.PlaySoundEffect(_multiplierRespinStart, 0f, _reelSoundVolume, (src) =>
				{
					_multiplierRespinStartSource = src;
				}, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			// Static flags on the jackpot symbol class keep multipliers hidden, and all jackpot
			// symbols hidden, while overlays are shown on them; _hideAll is cleared before
			// spinning.
			DragonsPearlJackpotSymbol._showMultipliers = false;
			DragonsPearlJackpotSymbol._hideAll = true;

			// A strip made only of jackpot symbols, so whatever index a multiplier reel stops on,
			// it shows a jackpot symbol.
			SymbolValue[] jackpotStrip = new SymbolValue[]
				{
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol,
					SymbolValue.Jackpot_Symbol
				};

			for (int i = 0; i < multiplierReels.Count; i++)
			{
				ReelControllerSingleSymbol reel = multiplierReels[i];
				reel.SetReelStrip(jackpotStrip);
				reel.Show(multiplierSymbols[i]);
			}

			DragonsPearlJackpotSymbol._hideAll = false;

			int numSpinningReels = 0;
			float lastSpinTime = 0;

			// Uses the same staggering as the respins, with the multiplier symbol count setting
			// the per-symbol time.
			spinSpeed = _spinTime / _numMultiplierSymbolsToSpin;
			for (int i = 0; i < multiplierReels.Count; i++)
			{
				ReelControllerSingleSymbol reel = multiplierReels[i];
				reel.Spin(1f);

				int extraSymbols = numSpinningReels * _spinAddSymbols;
				int symbolCount = _numMultiplierSymbolsToSpin + extraSymbols;
				float spinTime = _spinTime + spinSpeed * extraSymbols;
				reel.DoSpin(symbolCount, spinTime, _spinCurve, 0, MultiplierOnReelStop);

				lastSpinTime = spinTime;
				numSpinningReels++;
			}

			if (FCSoundClip.IsValid(_multiplierRespinSpin))
			{
				AudioPlayer.instance.PlaySoundEffect(_multiplierRespinSpin, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			yield return new WaitForSeconds(lastSpinTime);
			yield return new WaitForSeconds(1f);

			// The captured start sound is passed to FadeAudioSource, and the reference is cleared.
			if (_multiplierRespinStartSource != null)
			{
				AudioPlayer.instance.FadeAudioSource(_multiplierRespinStartSource, 0, 0, 0);
				_multiplierRespinStartSource = null;
			}

			if (FCSoundClip.IsValid(_multiplierRespinEnd))
			{
				AudioPlayer.instance.PlaySoundEffect(_multiplierRespinEnd, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			// multiplierVfxList and multiplierReels are indexed together, since both follow the
			// order of jpSymbolsWithMultiplier.
			for (int i = 0, n = multiplierVfxList.Count; i < n; i++)
			{
				DragonsPearlJpMultiplierVfx multiplierVfx = multiplierVfxList[i];
				ReelControllerSingleSymbol reel = multiplierReels[i];

				reel.SaveAndHide();
				reel._viewSymbol.SetIgnoreAnimation(true);
				reel._viewSymbol.SetIgnoreDarken(true);

				multiplierDelay = multiplierVfx.PlayEndAnim();

				if (_playSymbolSpecialAnimations)
				{
					reel._viewSymbol._symbolAnimation.PlaySpecialAnimation1(reel._viewSymbol);
				}
			}

			// Waits only for the end animation length of the last effect.
			yield return new WaitForSeconds(multiplierDelay);
			for (int i = 0; i < multiplierReels.Count; i++)
			{
				ReelControllerSingleSymbol reel = multiplierReels[i];
				DragonsPearlJackpotSymbol jpSymbol = reel._viewSymbol._symbolAnimation.GetComponent<DragonsPearlJackpotSymbol>();
				jpSymbol.ShowFinalValue();
			}

			DragonsPearlJackpotSymbol._showMultipliers = true;
			yield return new WaitForSeconds(0.5f);
		}

		yield return new WaitForSeconds(1f);

		// Collection walks every symbol on each reel and sends a trail for each one that has a
		// jackpot symbol component, pausing _timeBetweenJpCollects between them; each prize is
		// added when its trail arrives.
		for (int reelId = 0; reelId < _reels.Length; reelId++)
		{
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reelId);
			for (int s = 0; s < symbols.Length; s++)
			{
				DragonsPearlJackpotSymbol jpSymbol = (symbols[s] as ReelSymbol2D)._symbolAnimation.GetComponent<DragonsPearlJackpotSymbol>();
				if (jpSymbol != null)
				{
					TrailToCoinBox(jpSymbol.GetFinalPrize(), jpSymbol.transform.position, reelId, s);
					yield return new WaitForSeconds(_timeBetweenJpCollects);
				}
			}
		}

		yield return new WaitForSeconds(1f);

		_winBoxAnimation.PlayWinboxVFX();

		if (_playSymbolSpecialAnimations)
		{
			PlayWinAnimatedSymbols();
			yield return new WaitForSeconds(_symbolWinAnimationDuration);
			ResetAnimatedSymbols();
		}

		// Clears every landing effect before restoring music and UI.
		ReelManagerView.instance.ForEachSymbol((reelId, s) =>
		{
			_vfx[reelId][s].Hide();
		});

		// Ends the free-spin visuals only when they were started at the top of this coroutine.
		if (_useFreespinEffects && !inFreeSpins)
		{
			_sm.EmitOnEndFreeSpins(0d);
			_sm._inFreeSpinModeVfx = false;

			var customSounds = _sm.GetMechanicsView<CustomFreeSpinsSounds>();
			_sm._uiManagerSlotMachine.SetFreeSpinUiEnabled(false, true);
		}
		else
		{
			MusicController.instance.PlayMusic();
		}

		SlotMachine.instance._uiManagerSlotMachine.SetFeatureActive(false);

		if (OnRespinsEnd != null)
		{
			OnRespinsEnd();
		}
	}

	/// <summary>
	/// Plays a start effect at the jackpot symbol. After 0.3 s it spawns a trail, hides this
	/// position's landing effect and flies a 0.8 s curved move to the _xPaysY element. The prize is
	/// credited to last win on arrival.
	/// </summary>
	void TrailToCoinBox(double prizeAmount, Vector3 startPos, int reelId, int s)
	{
		var trailStart = GameObject.Instantiate(_trailStartVfx);
		trailStart.transform.position = startPos;

		HelperMethods.CallAfterDelay(() =>
		{
			var trail = GameObject.Instantiate(_trailVfx);
			trail.transform.position = startPos;

			_vfx[reelId][s].Hide();

			if (FCSoundClip.IsValid(_jpTrail))
			{
				AudioPlayer.instance.PlaySoundEffect(_jpTrail, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}

			// Curve power is drawn at random from this reel's range.
			float speed = UnityEngine.Random.Range(_trailPowerRange[reelId]._min, _trailPowerRange[reelId]._max);
			Vector3 targetPos = _sm._uiManagerSlotMachine._xPaysY.transform.position;
			trail.transform.DOCurvedMove2D(targetPos, speed, 0.8f).OnComplete(() =>
			{
				CreditBalance.instanceLastWin.AddCredits(prizeAmount);
				Destroy(trail.gameObject, 1f);

				if (FCSoundClip.IsValid(_jpTrailExplode))
				{
					AudioPlayer.instance.PlaySoundEffect(_jpTrailExplode, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
				}
			});
		}, 0.3f);
	}

	/// <summary>
	/// Stop callback for respin overlays: plays the stop sound for every stop. A jackpot hides the
	/// overlay, shows the landing effect with true, plays the land sound and optionally starts the
	/// special animation. Any other symbol goes to the oversized check.
	/// </summary>
	void RespinOnReelStop(ReelControllerSingleSymbol reel, SymbolValue symbolValue)
	{
		if (FCSoundClip.IsValid(_reelStop))
		{
			AudioPlayer.instance.PlaySoundEffect(_reelStop, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		}

		if (symbolValue == SymbolValue.Jackpot_Symbol)
		{
			reel.SaveAndHide();
			_vfx[reel._viewSymbol._ReelId][reel._viewSymbol._SymbolVisibleId].Show(true);

			AudioPlayer.instance.PlaySoundEffect(_jpSymbolLand, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);

			if (_playSymbolSpecialAnimations)
			{
				StartCoroutine(SymbolAnimationCor(reel));
			}
		}
		else
		{
			CheckForOversizedSymbols(reel, symbolValue);
		}
	}

	/// <summary>
	/// Runs after one second, and only for symbols that have a special animated object; these are
	/// added to _animatedSymbols for the later win animation.
	/// </summary>
	IEnumerator SymbolAnimationCor(ReelControllerSingleSymbol reel)
	{
		yield return new WaitForSeconds(1f);

		ReelSymbol2D symbol = reel._viewSymbol;
		if (symbol._symbolAnimation._specialAnimatedGameObject != null)
		{
			_animatedSymbols.Add(symbol);
			symbol._symbolAnimation.PlaySpecialAnimation1(symbol);
			symbol._symbolAnimation.SetMaskIdToReel(reel._reelId);
		}
	}

	/// <summary>
	/// Plays special animation 2 on every collected symbol, passing null and -1.
	/// </summary>
	void PlayWinAnimatedSymbols()
	{
		for (int i = 0, n = _animatedSymbols.Count; i < n; i++)
		{
			ReelSymbol2D symbol = (ReelSymbol2D)_animatedSymbols[i];
			symbol._symbolAnimation.PlaySpecialAnimation2(_animatedSymbols[i], null, -1);
		}
	}

	/// <summary>
	/// Makes each collected symbol static and empties the list, so the next feature starts with
	/// none.
	/// </summary>
	void ResetAnimatedSymbols()
	{
		for (int i = 0, n = _animatedSymbols.Count; i < n; i++)
		{
			ReelSymbol2D symbol = (ReelSymbol2D)_animatedSymbols[i];
			symbol._symbolAnimation.MakeStatic();
		}

		_animatedSymbols.Clear();
	}

	/// <summary>
	/// For each matching entry in _oversizedSymbols, the overlay is hidden and recorded, and the
	/// underlying symbol darkened; a value listed twice records the reel twice.
	/// </summary>
	void CheckForOversizedSymbols(ReelControllerSingleSymbol reel, SymbolValue symbolValue)
	{
		for (int i = 0, n = _oversizedSymbols.Length; i < n; i++)
		{
			if (_oversizedSymbols[i] == symbolValue)
			{
				reel.SaveAndHide();
				_oversizedSymbolReels.Add(reel);
				_dark.DarkenSymbol(reel._viewSymbol);
			}
		}
	}

	/// <summary>
	/// Multiplier spins play only the jackpot land sound on each stop.
	/// </summary>
	void MultiplierOnReelStop(ReelControllerSingleSymbol reel, SymbolValue symbolValue)
	{
		AudioPlayer.instance.PlaySoundEffect(_jpSymbolLand, 0f, _reelSoundVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
	}

	/// <summary>
	/// Runs when reel setup completes. It creates the message bar effect at the top target and the
	/// two flash bars. For every visible symbol position it adds one hidden overlay reel on the
	/// base respin strip and one hidden landing effect, both placed on that symbol and scaled like
	/// the reels holder.
	/// </summary>
	void InitReels()
	{
		var slotMachine = SlotMachine.instance._uiManagerSlotMachine;
		_messageBarVfxParticle = Instantiate<GameObject>(_messageBarVfxPrefab);
		// At an aspect ratio of 1.6, the effect's scaler is reset to unit scale, marked as not
		// built for widescreen and rerun.
		if (Brain._aspectRatio == 1.6f)
		{
			var scaler = _messageBarVfxParticle.GetComponent<AspectRatioScaler>();
			if (scaler != null)
			{
				_messageBarVfxParticle.transform.localScale = Vector3.one;
				scaler._builtForWidescreen = false;
				scaler.Awake();
			}
		}
		_messageBarVfxParticle.gameObject.SetActive(false);
		_messageBarVfxParticle.transform.SetParent(transform);
		_messageBarVfxParticle.transform.position = slotMachine._messageBarTopTarget.position;
		// If the effect has a SkeletonAnimation, flashes play it; otherwise UpdateRespinText
		// activates the whole object instead.
		_messageBarSpineVfx = _messageBarVfxParticle.GetComponent<SkeletonAnimation>();

		_leftMessageBar = SetupMessageBar(slotMachine._messageBarLeftBg);
		_rightMessageBar = SetupMessageBar(slotMachine._messageBarRightBg);

		_oversizedSymbolReels.Clear();

		Vector2 symbolSize = _sm._themeConfig._SymbolSize;
		_reels = new ReelControllerSingleSymbol[ReelManagerView.instance._NumReels][];
		_vfx = new RespinJpLandVfx[ReelManagerView.instance._NumReels][];
		for (int r = 0; r < _reels.Length; r++)
		{
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(r, false);
			_reels[r] = new ReelControllerSingleSymbol[symbols.Length];
			_vfx[r] = new RespinJpLandVfx[symbols.Length];

			for (int s = 0; s < symbols.Length; s++)
			{
				// The shared config is initialised and given the symbol prefab again for every
				// position, before the reel prefab is instantiated from it.
				var reelConfig = _reelConfig._reelsConfig;
				reelConfig.Init();
				reelConfig.SetOverrideSymbolPrefab(_symbolPrefab);

				ReelControllerSingleSymbol reel = Instantiate(reelConfig._ReelPrefab) as ReelControllerSingleSymbol;
				reel.Init(0, reelConfig, SlotMachine.instance._uiManagerSlotMachine._reelCanvas, symbolSize.x, reelConfig._ReelPadding);

				ReelSymbol symbol = symbols[s];
				reel.SetReelStrip(_respinBase._symbols[0].ToArray());
				reel.SetupReel(reelConfig, symbolSize.x, symbolSize.y, null);
				reel.SetSymbolSize(symbolSize);
				reel.transform.localScale = SlotMachine.instance._reelsHolder.localScale;
				reel.transform.position = symbol.GetPosition();
				reel.gameObject.SetActive(false);
				_reels[r][s] = reel;

				RespinJpLandVfx vfx = Instantiate<RespinJpLandVfx>(_jackpotSymbolVfx);
				vfx.transform.SetParent(transform);
				vfx.transform.position = symbol.GetPosition();
				vfx.gameObject.SetActive(false);
				vfx.gameObject.transform.localScale = SlotMachine.instance._reelsHolder.localScale;
				_vfx[r][s] = vfx;
			}
		}
	}

	/// <summary>
	/// Instantiates the bar image stretched to fill root with zero offsets, in fully transparent
	/// white, so the flash fades start from invisible.
	/// </summary>
	Image SetupMessageBar(RectTransform root)
	{
		Image barImage = Instantiate(_messageBarImage);

		barImage.transform.SetParent(root);
		RectTransform rectTransform = barImage.GetComponent<RectTransform>();
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.anchorMax = Vector2.one;
		rectTransform.anchoredPosition = Vector2.zero;
		rectTransform.localScale = Vector3.one;
		rectTransform.sizeDelta = Vector2.zero;
		barImage.color = new Color(1f, 1f, 1f, 0f);

		return barImage;
	}
}
