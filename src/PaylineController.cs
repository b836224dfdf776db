/*
 * Plays the win presentation after a spin. ShowPaylineResults resets the shared flags and starts a
 * coroutine. When showAllWins is set, the coroutine first pulses every result at once. It then
 * steps through the results one at a time, giving each _numPulses waits of
 * SlotMachine._paylineAnimTime, and restarts itself while looping is on. Each step goes through
 * ShowPaylineResult, which builds a PaylineSymbolPositions, lets subclasses draw through the
 * virtual hooks, animates the winning symbols and can post the win message. ResetForSpin and Hide
 * stop the coroutines and hide the line.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PaylineController : MonoBehaviour {

	public static PaylineController instance;

	public PaylineColors _colorsPrefab;

	protected bool _isPaylineShown { get; private set; } // single payline
	protected bool _arePaylinesShown { get; set; }       // loop of multiple paylines
	private bool _loop;
	private bool _skipFirstPaylineText;
	private bool _firstAnimLoop;
	
	/// <summary>
	/// Set by each ShowPaylineResults call and cleared when the coroutine first finishes a pass, so
	/// the done callbacks fire once per call rather than once per loop.
	/// </summary>
	private bool _resultsCallbackOneTimeTrigger;

	/// <summary>
	/// Per-step data passed to the machine's animate event and to each symbol animation; _firstLoop
	/// and _firstItem together mark the very first single-payline step after ShowPaylineResults.
	/// </summary>
	public class PaylineAnimationState {
		public bool _firstLoop;
		public bool _firstItem;
		public int _pulseNumber;
		public Phase _phase;
		public PaylineResult _paylineResult;
		public bool _animateIcons = true;
	}

	public enum Phase { All, Single, PreReelsStop }
	public int _numPulses = 1;

	protected virtual void Awake() {
		//If a child PaylineController is added to the slot machine prefab, destroy previous 
		if (this.enabled) {
			if (instance != null) {
				Destroy(instance.gameObject);
			}
			instance = this;
		}
	}

	protected virtual void OnDestroy() { }

	public void ShowPaylineResults(List<PaylineResult> results, bool skipFirstPaylineText = true, bool loop = true, bool showAllWins = true, bool playFirstSound = true) {
		if (results.Count == 0) {
			return;
		}

		// Clears any stop request left from an earlier StopAfterNextAnimFinishes so the new
		// presentation can run.
		_stopAfterNextAnimFinishes = false;
		Show(true);
		_skipFirstPaylineText = skipFirstPaylineText;
		_loop = loop;
		_firstAnimLoop = true;
		_resultsCallbackOneTimeTrigger = true;
		// The coroutine receives skipFirstPayline false here; only the loop restart can pass true,
		// after the first payline was deferred.
		StartCoroutine(ShowPaylineResultsCor(results, false, showAllWins, playFirstSound));
	}

	private IEnumerator ShowPaylineResultsCor(List<PaylineResult> results, bool skipFirstPayline = false, bool showAllWins = true, bool playFirstSound = true) {
		int resultsCount = results.Count;

		if (resultsCount == 0) {
			yield break;
		}

		// Copied from _firstAnimLoop at the start, so it is true only in the first pass after
		// ShowPaylineResults; it is cleared once the first single step has been shown.
		bool firstItemFirstLoop = _firstAnimLoop;

		bool skippedFirstPayline = false;

		bool firstItem = true;

		//Play win accents if there are more than one wins in case of a featureless machine
		bool playWinAccents = false;

		bool noFreeSpins = !SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins;

		if (showAllWins && resultsCount > 0 && noFreeSpins) {
			playWinAccents = true;
		}

		if (playWinAccents && playFirstSound && _firstAnimLoop) {
			if (!firstItemFirstLoop) {
				var shouldPlayWinLineWhooshSound = SlotMachine.instance.ShouldPlayWinLineWhooshSound?.Invoke() ?? false;
				if (shouldPlayWinLineWhooshSound) {
					AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._winLineWoosh);
				}
			}
		}

		// Every result is shown in the same frame with Phase.All, followed by one wait per pulse,
		// so _numPulses 2 with 4 results takes two waits, not eight.
		if (showAllWins) {
			for (int j = 0; j < _numPulses; j++) {
				for (int i = 0; i < results.Count; i++) {
					var result = results[i];
					PaylineAnimationState state = new PaylineAnimationState() {
						_firstLoop = false,
						_firstItem = false,
						_pulseNumber = j,
						_phase = Phase.All,
					};
					ShowPaylineResult(result, state, true, i);
				}
				yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			}

			if (!_loop) {
				StartCoroutine(ShowPaylineResultsCor(results, skipFirstPayline, showAllWins, playFirstSound));
				yield break;
			}
		}

		// Each result in order gets _numPulses steps; a stop request is checked only before a new
		// result starts, never between pulses.
		for (int payLineNum = 0; payLineNum < resultsCount; payLineNum++) {
			var result = results[payLineNum];
			if (_stopAfterNextAnimFinishes) {
				yield break;
			}
			PaylineAnimationState state = new PaylineAnimationState() {
				_phase = Phase.Single,
				_paylineResult = result
			};
			for (int pulseNum = 0; pulseNum < _numPulses; pulseNum++) {
				state._pulseNumber = pulseNum;
				// On the first step of the first pass with _skipFirstPaylineText set, the payline
				// is shown without its message and flagged so it is replayed with the message
				// after the others.
				if (firstItemFirstLoop) {
					// _firstItem is copied before firstItemFirstLoop is cleared.
					state._firstLoop = _firstAnimLoop;
					state._firstItem = firstItemFirstLoop;
					firstItemFirstLoop = false;
					if (_skipFirstPaylineText) {
						skippedFirstPayline = true;
						ShowPaylineResult(result, state, false, payLineNum);
					} else {
						ShowPaylineResult(result, state, true, payLineNum);
					}
				} else {
					// On a restarted loop, the deferred first payline's first pulse is skipped
					// because it was just shown at the end of the previous pass; continue also
					// skips that pulse's wait.
					if (firstItem && skipFirstPayline) {
						firstItem = false;
						continue;
					}
					state._firstLoop = _firstAnimLoop;
					state._firstItem = firstItemFirstLoop;
					ShowPaylineResult(result, state, true, payLineNum);
				}
				yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			}
			if (result._symbol == SymbolValue.Hi_Scatter) {
				// scatter is ShowPayline enabled, and we already waited for extra animations, so skip animations for the rest of the paylines
				break;
			}
		}

		//show the very first one last
		if (skippedFirstPayline) {
			// Replays results[0] with its message, marked as neither first loop nor first item, so
			// the symbol highlights are not repeated.
			for (int i = 0; i < _numPulses; i++) {
				PaylineAnimationState state = new PaylineAnimationState() {
					_firstLoop = false,
					_firstItem = false,
					_pulseNumber = i,
					_paylineResult = results[0],
					_phase = Phase.Single
				};
				ShowPaylineResult(results[0], state, true, 0);
				yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			}
		}

		if (_firstAnimLoop) {
			_firstAnimLoop = false;
		}

		if (_resultsCallbackOneTimeTrigger) {
			_resultsCallbackOneTimeTrigger = false;
			DoneShowingResultsCallback();
		}
		// A restart is scheduled only while the object is active, and it passes showAllWins false,
		// so only the single-payline pass repeats.
		if (gameObject.activeInHierarchy) {
			if (_stopAfterNextAnimFinishes) {
				yield break;
			}
			if (_loop) {
				StartCoroutine(ShowPaylineResultsCor(results, skippedFirstPayline, false));
			}
		} else {
			FC.Debug.Log("not looping because we are disabled");
		}
	}

	private void ShowPaylineResult(PaylineResult result, PaylineAnimationState state, bool showMessage = true, int index = 0) {
		var payline = new PaylineSymbolPositions(result);
		ShowPayline(payline, state, index);
		if (showMessage && InformationMessages.instance != null) {
			InformationMessages.instance.ShowPayline(result);
		}
	}

	private void ShowPayline(PaylineSymbolPositions payline, PaylineAnimationState state, int index) {
		var machine = SlotMachine.instance;

		// The event is raised for every step, including each result in the all-wins pass, before
		// any drawing.
		machine.EmitOnPaylineAnimate(payline, state, index);

		var c = machine._themeConfig;
		var symbolPositions = payline._paylineResult._symbolPositions;
		var reelPositions = payline._paylineResult._reelPositions;

		switch (payline._paylineResult._match) {
			case PaylineResultMatchType.InARow:
				// The line itself is drawn only in classic payline mode, not with 1024 paylines or
				// island pays.
				if (!c._use1024Paylines && !c._useIslandPays && c._usePaylines) {
					ShowInARowMatchPayline(payline, state._firstItem, index);
				}
				// Symbols are highlighted only on the first step of the first pass, each 0.1 s
				// later than the previous, so the fifth position starts at 0.4 s.
				if (state._firstLoop && state._firstItem) {
					for (int i = 0; i < symbolPositions.Length; i++) {
						var s = ReelManagerView.instance.GetSymbols(reelPositions[i])[symbolPositions[i]];
						s.PaylineHighlight(i * 0.1f);
					}
				}

				_isPaylineShown = true;
				break;
			case PaylineResultMatchType.Scatter:
				// A scatter has no line, so any line already drawn is hidden before the subclass
				// shows the scatter.
				HidePayline();
				_isPaylineShown = false;

				ShowScatterMatchPayline(payline);
				break;
			case PaylineResultMatchType.None:
				break;
		}

		if (!state._animateIcons || symbolPositions == null) {
			return;
		}

		int lastReelId = -1;
		for (int i = 0; i < symbolPositions.Length; i++) {
			bool shouldAnimateReel = false;
			bool requireExactMatch = false; //we have to check for each reel and pos if it is part of the payline, for 1024 and islandpays
			// In 1024 and island-pays modes every listed position animates; otherwise only the
			// first _count do, so a 3-of-a-kind on a 5-reel line animates indices 0 to 2.
			if (c._use1024Paylines) {
				shouldAnimateReel = true;
				requireExactMatch = true;
			} else if (c._useIslandPays) {
				shouldAnimateReel = true;
				requireExactMatch = true;
			} else if (i < payline._paylineResult._count) {
				shouldAnimateReel = true;
			}

			//  shouldAnimateReel is true unless the scatter is in a non-winning position
			//  where the blanket positions are for save money payline mode
			if (payline._paylineResult._realSymbolPositions.Count > 0) {
				// When scatter positions are recorded, membership in _realSymbolPositions alone
				// decides, replacing the choice made above.
				var blanketPosition = payline._paylineResult._realSymbolPositions.Find(a => a._position == symbolPositions[i] && a._reel == reelPositions[i]);
				if (blanketPosition != null) {
					shouldAnimateReel = true;
				} else {
					shouldAnimateReel = false;
				}
			}

			if (shouldAnimateReel) {
				var symbol = payline.GetSymbol(i);
				bool isSubReel = requireExactMatch && symbol._AttachedTallSymbol != null;
				// Each part of a tall symbol would otherwise start its animation again, so a
				// tall-symbol part whose _ReelId matches the last animated part is skipped.
				if (requireExactMatch && isSubReel) {
					//1024 wtp and islandpays with tall symbols only highlight reel subsymbols if
					//reel pos is present in _symbolPositions
					if (symbol._ReelId == lastReelId) {
						shouldAnimateReel = false;
					} else {
						lastReelId = symbol._ReelId;
					}
				}
				if (shouldAnimateReel) {
					symbol.PlaySymbolAnim(null, state);
				}
			}
		}
	}

	protected virtual void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstLoop, int index) {
	}

	protected virtual void ShowScatterMatchPayline(PaylineSymbolPositions payline) {
	}

	/// <summary>
	/// Stops the presentation mid-pass without firing the done callbacks and hides the line, but
	/// leaves the object active.
	/// </summary>
	public void ResetForSpin() {
		StopAllCoroutines();
		HidePayline();
	}

	public void Hide() {
		StopAllCoroutines();
		gameObject.SetActive(false);
		enabled = false;
		HidePayline();
	}

	public void Show(bool turnPaylineOn) {
		gameObject.SetActive(true);
		enabled = true;
		if (turnPaylineOn) {
			ShowPayline();
		}
	}

	public virtual void UpdatePaylineSize(int overrideHeight = -1) { }
	protected virtual void HidePayline() { }
	protected virtual void ShowPayline() { }

	private bool _stopAfterNextAnimFinishes;
	public void StopAfterNextAnimFinishes() {
		// Read before each new payline and before a loop restart, so the pulses already under way
		// finish first.
		_stopAfterNextAnimFinishes = true;
	}

	protected Color GetPaylineColor(PaylineSymbolPositions payline) {
		var config = SlotMachine.instance._themeConfig;
		// A custom colour takes precedence over rainbow mode. Rainbow picks by payline id modulo
		// palette size, so id 35 with 30 colours uses entry 5; white is the fallback.
		if (config._useCustomPaylinesColor) {
			return config._customPaylinesColor;
		}
		if (config._useRainbowPaylinesColor) {
			if (payline != null && payline._paylineResult != null && _colorsPrefab != null && _colorsPrefab._colors != null && _colorsPrefab._colors.Length > 0) {
				return _colorsPrefab._colors[payline._paylineResult._paylineId % _colorsPrefab._colors.Length];
			} else {
				return Color.white;
			}
		}
		return Color.white;
	}

	private event System.Action _oneTimeResultsCallback;
	private event System.Action _doneShowingResultsCallback;

	/// <summary>
	/// One-time callbacks are assigned rather than added, so a second one-time registration
	/// replaces the first.
	/// </summary>
	public void AddDoneShowingResultsCallback(System.Action cb, bool oneTime = false) {
		if (oneTime) {
			_oneTimeResultsCallback = cb;
		} else {
			_doneShowingResultsCallback += cb;
		}
	}

	public void RemoveDoneShowingResultsCallback(System.Action cb) {
		_doneShowingResultsCallback -= cb;
	}

	protected void DoneShowingResultsCallback() {
		// A pending one-time callback runs and is cleared instead of the persistent callbacks, not
		// as well as them.
		if (_oneTimeResultsCallback != null) {
			_oneTimeResultsCallback();
			_oneTimeResultsCallback = null;
		} else if (_doneShowingResultsCallback != null) {
			_doneShowingResultsCallback();
		}
	}
}
