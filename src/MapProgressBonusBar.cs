/*
 * Flies copies of the tracked symbol from the reels to the bar after a payout, or after a big win
 * hides. After _flyTime it sets the bar to the mechanic's _visualPercent, or fills it and locks it
 * when a step completed. The lock holds until the view reports the step feature complete.
 * _collectedSymbols stops a symbol from flying twice in a spin and is cleared at spin start.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MapProgressBonusBar : MonoBehaviour
{
	public Transform _flySymbol;
	public Transform _flyTarget;

	public ParticleSystem _partialFillEffect;
	public ParticleSystem _conpleteFillEffect;

	public float _flyTime;
	public bool _useTweenScale;
	public float _finalScale;

	public FloatRange[] _flyPowerRange;

	public ProgressBarControl _progressBar;

	public float _delayAfterFill;

	public float _flyDelay;

	public FCSoundClip _collectSound;

	private List<ReelSymbol> _collectedSymbols;

	private MapProgressBonus _mechanic;
	private MapProgressBonusView _view;
	private MapProgressBonusMap _map;

	private bool _barLocked;

	private void Awake()
	{
		_collectedSymbols = new List<ReelSymbol>();

		_mechanic = SlotMachine.instance._model.GetCustomMechanics<MapProgressBonus>();

		// Starts at the persisted progress instantly, with no animation.
		_progressBar.SetValue(_mechanic._visualPercent, true, 0);

		SlotMachine.instance.OnPayout += OnPayout;
		SlotMachine.instance.OnSpinStart += OnSpinStart;

		BigWinText big_win = Core.Get<BigWinText>();
		if (big_win != null)
		{
			big_win.OnHide += OnBigWinEnded;
		}
	}

	private void Start()
	{
		_view = SlotMachine.instance.GetMechanicsView<MapProgressBonusView>();
		_view.OnMapBonusStepCompleteView += OnBarFeatureComplete;
	}

	public void OnClick()
	{
		if (SlotMachine.instance._inFreeSpinModeVfx)
		{
			return;
		}

		// Returns when CacheSlotMachineButtonClick, which is given this same handler, reports
		// true.
		if (UiManager.instance.CacheSlotMachineButtonClick(OnClick))
		{
			return;
		}

		SlotMachine.instance.SetAutoSpin(false);

		_map = _view.ShowMapScreen();
	}

	private void OnDestroy()
	{
		SlotMachine.instance.OnPayout -= OnPayout;
		SlotMachine.instance.OnSpinStart -= OnSpinStart;

		BigWinText big_win = Core.Get<BigWinText>();
		if (big_win != null)
		{
			big_win.OnHide -= OnBigWinEnded;
		}

		if (_map != null)
		{
			Destroy(_map.gameObject);
		}
	}

	private void OnPayout()
	{
		if (SlotMachine.instance._model._gotBigWin)
		{
			// will collect in OnBigWinEnded
			return;
		}

		// Skipped on big wins; OnBigWinEnded collects instead.
		CollectSymbolsAndUpdateProgress(_mechanic._gotStepIncrease);
	}

	private void OnBigWinEnded()
	{
		if (_view._showingBigWins)
		{
			// if this is actually just the next big win starting, do not push updates to the bar
			return;
		}

		CollectSymbolsAndUpdateProgress(_mechanic._gotStepIncrease);
	}

	private void CollectSymbolsAndUpdateProgress(bool gotStepIncrease, bool forceUpdate = false)
	{
		if (SlotMachine.instance._gameplaySimulator)
		{
			return;
		}

        // Locked after a full-fill animation so new progress does not hide it before the step
        // feature finishes.
        if (_barLocked)
        {
            return;
        }

		var symbolValue = _mechanic._progressBarSymbol;

		ReelManagerView.instance.ForEachSymbol((symbol) =>
		{
			if (symbol._SymbolValue == symbolValue)
			{
				if (!_collectedSymbols.Contains(symbol))
				{
					if (FCSoundClip.IsValid(_collectSound))
					{
						AudioPlayer.instance.PlaySoundEffect(_collectSound);
					}
					var flySymbol = FCUtils.InstantiateAsChild(_flySymbol, symbol.transform, true);

					// Fly arc strength is random within a per-reel range, so _flyPowerRange needs
					// an entry for every reel id.
					float power = Random.Range(_flyPowerRange[symbol._ReelId]._min, _flyPowerRange[symbol._ReelId]._max);

					if (_useTweenScale)
						flySymbol.DOScale(_finalScale, _flyTime);

					HelperMethods.DOCurvedMove2D(flySymbol, (Vector2)_flyTarget.position, power, _flyTime)
											.SetDelay(_flyDelay)
											.OnComplete(() => { Destroy(flySymbol.gameObject); });

					_collectedSymbols.Add(symbol);
				}
			}
		}, false);

		// forceUpdate refreshes the bar after unlocking even when no new symbols landed.
		if (_collectedSymbols.Count > 0 || forceUpdate)
		{
			// Delayed by the fly time so the bar moves as the symbols arrive.
			HelperMethods.CallAfterDelay(() =>
			{
				ProgressBarUpdate(_mechanic._visualPercent, gotStepIncrease);
			}, _flyTime);
		}
	}

	private void ProgressBarUpdate(float percent, bool gotFill = false, bool noVfx = false)
	{
		// A completed step shows a full bar rather than the carried-over percent, then locks.
		if (gotFill && _conpleteFillEffect != null)
		{
			_progressBar.SetValue(1, false);

			if (_conpleteFillEffect != null)
			{
				_conpleteFillEffect.Play();
			}

			_barLocked = true;
		}
		else
		{
			_progressBar.SetValue(percent, false);

			if (_partialFillEffect != null && !noVfx)
			{
				_partialFillEffect.Play();
			}
		}
	}

	private void OnBarFeatureComplete()
	{
		_barLocked = false;

		// recollect, atm only for big wins shows zero index
		CollectSymbolsAndUpdateProgress(false, true);
	}

	private void OnSpinStart()
	{
		_collectedSymbols.Clear();
	}
}
