/*
 * Plays the collection sequence after the reels stop. Each symbol listed by the model's spin-end
 * pass is hidden and replaced by a flying copy aimed at the fill bar. The bar and bonus panel then
 * count up to the model's new totals. With no minigame play in the summary, the bar update runs in
 * a detached coroutine so the flow can continue; with one, the caller waits through the fly, land
 * and bar steps. OnPayout empties the bar and panel after a triggered minigame pays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public sealed class CustomBonusFromSymbolsView : MonoBehaviour
{
	[SerializeField]
	private float _countUpDelay = 0.3f;
	[SerializeField]
	private Transform _symbolPrefab;
	[SerializeField]
	private Transform _landVfx;
	[SerializeField]
	private FCSoundClip _tweenSound;
	[SerializeField]
	private float _countUpTime;
	[SerializeField]
	private float _countUpTweenScale;
	[SerializeField]
	private int _countUpTweenLoops;
	[SerializeField]
	private float _landAnimTime;
	[SerializeField]
	private float _flyAnimTime;
	[SerializeField]
	private float _delay;
		
	private SlotMachine _sm;
	private CustomBonusFromSymbols _mechanics;
	private FillBar _bar;
	private BonusPanel _bonusPanel;
	private Tween _countUpTween;
	
	private void Awake()
	{
		_sm			 = SlotMachine.instance;
		_mechanics	 = _sm._model.GetCustomMechanics<CustomBonusFromSymbols>();
		_bar 		 = FindObjectOfType<FillBar>();
		_bonusPanel	 = FindObjectOfType<BonusPanel>();
		
		_sm.OnPayout += OnPayout;
		
		if (!_bar._useFxProgressBar)
		{
			_bar._progress.SetValueRange(0,1);
		}
		
		_bar.SetValue(_mechanics._progressPercent, true);
		// Seeds the panel with the persisted amount so it starts from the stored total.
		_bonusPanel._amount.AddStartCredits(_mechanics._bonusAmount);
	}
	
	private void OnDestroy()
	{
		_sm.OnPayout -= OnPayout;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		yield return StartCoroutine(AnimateSymbols());
	}
	
	private IEnumerator AnimateSymbols()
	{
		// Zero or fewer minigame plays lets the bar finish in the background.
		bool animAsync = _sm._model._currentSpinResultSummary._minigamePlays <= 0;
		//When there's a minigame, wait until the symbols animate up before they're dispatched to the particles so the bonus amount is updated.
		Vector3 symbolOffset = new Vector3(0, 0, -700);
		for (int i = 0, i_cache = _mechanics._symbolsPositions.Count; i < i_cache; i++)
		{
			//Hide Symbol	
			SymbolPosition symPos = _mechanics._symbolsPositions[i];
			ReelSymbol symbol = ReelManagerView.instance.GetSymbols(symPos._reel)[symPos._position];
			symbol.HideSymbol();

			//Copy Symbol
			Transform t = Instantiate(_symbolPrefab, symbol._SymbolRoot.position + symbolOffset, Quaternion.identity) as Transform;
			// Setting parent keeps the world position; the scale is then reset to one under the
			// reels holder.
			t.parent = SlotMachine.instance._reelsHolder;
			t.localScale = Vector3.one;
			CustomBonusFromSymbolsAnimator tAnimator = t.GetComponentInChildren<CustomBonusFromSymbolsAnimator>();

			//Anim Symbol towards Bar
    		string bonus = HelperMethods.ConvertToShortNumberNotation3((double)_sm._model._lastBetAmount/_mechanics._pointsForTrigger, false);
			// The label shows bet / trigger, the same per-symbol value the model adds.
			tAnimator.SetAnimationValues(_bar._targetPos.position + symbolOffset, _flyAnimTime, symbol, bonus, _delay);
		}

		//Update Bar
		if (_mechanics._symbolsPositions.Count > 0)
		{
			// Finishes the previous spin's punch tween and restores the text scale before a new
			// one starts.
			if (_countUpTween != null)
			{
				_countUpTween.Complete();
				_bonusPanel._amount._textBox.transform.localScale = Vector3.one;
			}

			// Read after the model's spin-end pass, so these totals already include this spin.
			ObscuredDouble newBonus = _mechanics._bonusAmount;
			float newProgress = _mechanics._progressPercent;
			
			if (animAsync)
			{
				StartCoroutine(AnimateSymbolsAsync(_flyAnimTime + _landAnimTime, newBonus, newProgress));
			}
			else
			{
							
				float delay = _landAnimTime+_flyAnimTime;
				
				//Animate bar
				AudioPlayer.instance.PlaySoundEffect(_tweenSound);
				// Waits for the copies to fly and land before the bar moves.
				yield return new WaitForSeconds(delay);
			
				FCUtils.InstantiateAsChild(_landVfx, _bar._targetPos);
				
				yield return StartCoroutine(AnimateBar(newBonus, newProgress));
			}
		}
		
		yield return null;
	}

	private IEnumerator AnimateSymbolsAsync(float delay, double bonus, float progress)
	{
		AudioPlayer.instance.PlaySoundEffect(_tweenSound);
		yield return new WaitForSeconds(delay);

		if(_bar._targetPos != null)
		{
			FCUtils.InstantiateAsChild(_landVfx, _bar._targetPos);
		}
		
		StartCoroutine(AnimateBar(bonus, progress));
	}

	private IEnumerator AnimateBar(double bonusCredits, float progress)
	{
		if (_sm._model._currentSpinResultSummary._minigamePlays > 0)
		{
			// On a trigger the model has already reset the points to 0, so the bar is shown full
			// instead of at the progress value.
			_bar.SetValue(1, false);
			_bar.ShowBarFillFX(true);
		}
		else
		{
			_bar.SetValue(progress, false);
		}
		
		yield return new WaitForSeconds(_countUpDelay);

		//Update Bonus Amount
		_bonusPanel._amount._uiUpdateForceStop = false;
		// Adds only the difference from what the panel shows, so it lands on the persisted total;
		// e.g. shown 40, target 55 adds 15 over _countUpTime.
		_bonusPanel._amount.AddCredits(bonusCredits - _bonusPanel._amount._actualCredits, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _countUpTime);

		// One delay slot plus loops - 1 punches fill _countUpTime; e.g. 1.2 s with 4 loops gives a
		// 0.3 s delay and three 0.3 s punches.
		float tweenTime = _countUpTime / _countUpTweenLoops;
		Vector3 tweenPos = new Vector3(_countUpTweenScale, _countUpTweenScale, _countUpTweenScale);
		_countUpTween = _bonusPanel._amount._textBox.transform.DOPunchScale(tweenPos, tweenTime, 0, 0.0f).SetLoops(_countUpTweenLoops - 1).SetDelay(tweenTime).OnComplete(delegate
		{
			_countUpTween = null;
		});
	}

	private void OnPayout()
	{
		if (_sm._model._currentSpinResultSummary._minigamePlays > 0)
		{
			//After the minigame's credits are given via OnPayout, reset the bar because of simulations.
			_bar.SetValue(0, false);
			_bonusPanel._amount.Reset();
			_bar.ShowBarFillFX(false); //Disable FxBarProgress gameObject after resetting it. This way next minigame wont have any conflict because animation will not start automatically.
		}
	}
}
