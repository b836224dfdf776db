/*
 * Shows the player's experience level and progress with a bar, text labels and flying stars, while
 * the numbers live in an ExpManagerModel created in Awake and shared with Brain.instance. Start
 * registers for tuning data, and once tuning arrives a data-loaded callback restores the model.
 * The view copies (_expAmountView, _expLevelView, _nextExpAmountView) lag behind the model so they
 * can animate. ResetBar copies the model in only when _readyForReset is set, and otherwise records
 * _needsReset. ActivateJackpot blocks resets until IncrementLevel sets _readyForReset again and
 * applies any reset left pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using ZENLANIX;


public class ExpManager : MonoBehaviour
{
	public double _expAmountView
	{
		get
		{
			return this.__expAmountView;
		}
		set
		{
			this.__expAmountView = value;
		}
	}

	private double __expAmountView = 0;

	public int _expLevelView;
	public double _nextExpAmountView;
	public ProgressBarControlBase _progressBar;
	public Transform _starRootT;
	public Transform _starSpewOrigin;
	public ParticleSystem _starFX;
	public Transform _star;
	public tk2dSprite _starSprite;
	public Transform _starT;
	/// <summary>
	/// Gate for ResetBar. It is false until an enabled model is restored, and false again while a
	/// level-up plays; _needsReset remembers a refused reset.
	/// </summary>
	private bool _readyForReset = false;
	private bool _needsReset = false;
	private bool _levelingUp = false;
	public TextBoxProxy _levelText;
	public TextBoxProxy _levelStarText;
	public ExpManager.ExpTextMode _expTextMode;
	public TextBoxProxy _expText;
	public GameObject _expBar;
	public GameObject _expBarBg;
	protected float _textFitWidth;
	protected Vector3 _textStartSize;
	public ExpManagerModel _model;
	public bool _uploadedLog = false;

	public static bool _init = false;
	private FlowControl _starSpewFlowControl = new FlowControl();
	public const float BAR_ANIM_TIME = 2f;
	public const float BAR_ANIM_WAIT_TIME = 0.5f;
	public AnimationCurve _starRotateCurve;
	public AnimationCurve _starScaleCurve;


	public static ExpManager instance;

	/// <summary>
	/// Fraction of the current level done, so 300 of 1200 gives 0.25; a zero threshold gives
	/// infinity or NaN under double division.
	/// </summary>
	public double _levelUpPercent
	{
		get
		{
			return this._model._expAmount / this._model._nextExpAmount;
		}
	}

	/// <summary>
	/// Registers the singleton and the model before any Start runs, so other objects can reach them
	/// there.
	/// </summary>
	private void Awake()
	{
		ExpManager.instance = this;
		this._model = new ExpManagerModel(this);
		Brain.instance._xp = this._model;
		this._uploadedLog = false;
		if (this._expText != null)
		{
			this._textStartSize = this._expText.transform.localScale;
		}
		if (Brain._widescreen)
		{
			this._textFitWidth = 5.74f;
		}
		else
		{
			this._textFitWidth = 6.5f;
		}
	}

	/// <summary>
	/// This first ResetBar normally only records _needsReset, since _readyForReset is still false.
	/// </summary>
	private void Start()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(new Action<TuningData>(this.LoadTuningData));
		this.SetupBar();
	}

	public void SetupBar()
	{
		this.ResetBar(true);
	}

	/// <summary>
	/// Only an enabled model opens the bar for resets and snaps it to the restored values.
	/// </summary>
	private void RestoreFromDataPersister(PersistedData data)
	{
		this._model.RestoreFromDataPersister(data);
		if (this._model._enabled)
		{
			this._readyForReset = true;
			this._levelingUp = false;
			ExpManager._init = true;
			this.ResetBar(true);
		}
	}

	/// <summary>
	/// Persisted data is hooked up only after tuning has loaded, so the model is restored on top of
	/// its tuning.
	/// </summary>
	private void LoadTuningData(TuningData tuning)
	{
		this._model.LoadTuningData(tuning);
		DataPersister.instance.AddOnDataLoadedCallback(new Action<PersistedData>(this.RestoreFromDataPersister));
	}

	/// <summary>
	/// Moves only the view copy: the text tweens up from the old value, and the bar gets the new
	/// value with its immediate flag off.
	/// </summary>
	public void AddExperienceToView(double toAdd)
	{
		double expAmountView = this._expAmountView;
		this._expAmountView += toAdd;
		this.AnimateExpText(expAmountView);
		this._progressBar.SetValue((float)this._expAmountView, false, 0f);
	}

	/// <summary>
	/// Records StarFlyingAdvance as UiManager's pending stars and enables the flow control handed
	/// to SpewFakeStars; StarsHitDone, chained with any onLastHitCB, clears that pending entry.
	/// Without a spew area the stars start from _starSpewOrigin, or else the lobby options button,
	/// and fromBonusXpMessage is passed as false.
	/// </summary>
	public void AddFakeExperienceWithSpewingStars(double xp, Transform starSpewArea = null, float starAmount = 0.5f, bool fromBonusXpMessage = true, double xpMod = 1.0, bool noCurve = false, float minUp = 70, float maxUp = 250, bool freeSpin = false, float zOffsetStart = 0, float zOffsetEnd = 0, Action onLastHitCB = null, float speedMod = 1)
	{
		UiManager.instance._pendingExpManagerStars = StarFlyingAdvance;
		this._starSpewFlowControl._enabled = true;
		Transform destination = this._starRootT;
		if (starSpewArea == null)
		{
			Transform origin = this._starSpewOrigin;
			if (origin == null)
			{
				origin = LobbyTopBar.instance._optionsButton.transform;
			}
			SpewManager.instance.SpewFakeStars(starAmount, origin, destination, this.StarsHitStarted, new Action(this.StarsHitDone) + onLastHitCB, this._starSpewFlowControl, false, xp, noCurve, minUp, maxUp, freeSpin, zOffsetStart, zOffsetEnd, speedMod);
		}
		else
		{
			SpewManager.instance.SpewFakeStars(starAmount, starSpewArea, destination, this.StarsHitStarted, new Action(this.StarsHitDone) + onLastHitCB, this._starSpewFlowControl, fromBonusXpMessage, xp, noCurve, minUp, maxUp, freeSpin, zOffsetStart, zOffsetEnd, speedMod);
		}
		base.StartCoroutine(this.BarAnimTimer());
	}

	public void OnReParent()
	{
		if (this._progressBar != null)
		{
			this._progressBar.OnReParent();
		}
	}

	/// <summary>
	/// Plays the star particle effect half a second after the stars begin.
	/// </summary>
	private IEnumerator BarAnimTimer()
	{
		yield return new WaitForSeconds(0.5f);
		if (this._starFX != null)
		{
			this._starFX.Play();
		}
		yield break;
	}

	public bool IsLevelingUp()
	{
		return this._levelingUp;
	}

	/// <summary>
	/// True only when no level-up is running, the model has reached its threshold, and _expLevels
	/// has a level above the current one; level 4 needs at least 6 entries.
	/// </summary>
	public bool WillLevelUp()
	{
		return !this._levelingUp && this._model._expAmount >= this._model._nextExpAmount && this._model._expLevels.Count > this._model._expLevel + 1;
	}

	private void StarFlyingAdvance()
	{
		this._starSpewFlowControl._enabled = false;
	}

	private void StarsHitStarted()
	{
	}

	private void StarsHitDone()
	{
		UiManager.instance._pendingExpManagerStars = null;
	}

	/// <summary>
	/// Marks the level-up as running and closes ResetBar; the jackpot sequence is given the model's
	/// IncrementLevel to call.
	/// </summary>
	public void ActivateJackpot()
	{
		this._levelingUp = true;
		this._readyForReset = false;
		SpewManager.instance.ActivateJackpotMode(new Action(this._model.IncrementLevel), new Action(this.JackpotStarted), new Action(this.CongratsScreenShown));
	}

	private void CongratsScreenShown()
	{
	}

	private void JackpotStarted()
	{
	}

	/// <summary>
	/// Does nothing without a bar. With immediately false, the view amount is not copied from the
	/// model, and the bar gets its new range and value without the immediate flag.
	/// </summary>
	public void ResetBar(bool immediately)
	{
		if (this._progressBar == null)
		{
			return;
		}
		if (!this._readyForReset)
		{
			this._needsReset = true;
			return;
		}
		this._needsReset = false;
		this._levelingUp = false; 
		this._expLevelView = this._model._expLevel;
		if (immediately)
		{
			this._expAmountView = this._model._expAmount;
		}
		this._nextExpAmountView = this._model._nextExpAmount;
		if (this._levelText != null)
		{
			this._levelText.text = string.Format("Level {0}", _expLevelView);
		}
		if (this._levelStarText != null)
		{
			this._levelStarText.text = _expLevelView.ToString();
		}
		this.UpdateExpText();
		this._progressBar.SetValueRange(0f, (float)this._nextExpAmountView);
		this._progressBar.SetValue((float)this._expAmountView, immediately, 0f);
	}

	public double _animView { get; set; }

	/// <summary>
	/// Completes any running "exp" tween first so two tweens never fight over _animView, then
	/// tweens it to the view amount over half a second, redrawing the text at each step.
	/// </summary>
	private void AnimateExpText(double oldValue)
	{
		this._animView = oldValue;
		HOTween.Complete("exp");
		HOTween.To(this, 0.5f, new TweenParms().Prop("_animView", _expAmountView).OnUpdate(delegate()
		{
			UpdateExpText(_animView, _nextExpAmountView);
		}).Id("exp"));
	}

	/// <summary>
	/// Caps the shown amount at the threshold, so experience past it reads as full.
	/// </summary>
	private void UpdateExpText()
	{
		double expAmountView = this._expAmountView;
		if (expAmountView > this._nextExpAmountView)
		{
			expAmountView = this._nextExpAmountView;
		}
		this.UpdateExpText(expAmountView, this._nextExpAmountView);
	}
	/// <summary>
	/// Points shows counts such as 450/1,000 in an English culture. Percent floors its value, so
	/// 999 of 1000 shows 99%, and PercentFloat keeps two decimals. A zero threshold leaves "0%" or
	/// "0.00%", and max level overrides every mode.
	/// </summary>
	private void UpdateExpText(double currentXp, double nextExpAmountView)
	{
		if (this._expText == null)
		{
			return;
		}
		if (currentXp > nextExpAmountView)
		{
			currentXp = nextExpAmountView;
		}
		string text = "0%";
		if (this._model.AtMaxLevel(true))
		{
			text = "MAX LEVEL";
		}
		else
		{
			switch (this._expTextMode)
			{
			case ExpManager.ExpTextMode.Points:
				text = string.Format("{0:N0}/{1:N0}", currentXp, nextExpAmountView);
				break;
			case ExpManager.ExpTextMode.Percent:
				if (nextExpAmountView != 0.0)
				{
					float num = (float)(currentXp / nextExpAmountView) * 100f;
					text = string.Format("{0:N0}%", Mathf.FloorToInt(num));
				}
				break;
			case ExpManager.ExpTextMode.PercentFloat:
				text = "0.00%";
				if (nextExpAmountView != 0.0)
				{
					float num2 = (float)(currentXp / nextExpAmountView) * 100f;
					text = string.Format("{0:0.00}%", num2);
				}
				break;
			}
		}
		this._expText.text = text;
	}

	/// <summary>
	/// Reports the level-up to tracking with the current level, then reopens resets and applies one
	/// that was refused during the level-up.
	/// </summary>
	internal void IncrementLevel()
	{
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
			{
				sub2 = TrackingEventSub2.level_up,
				sub3 = UiManager.instance.GetCurrentGameStateTheme(),
				sub5 = UiManager.instance.GetCurrentGameState().ToString(),
				sub6 = this._model._expLevel.ToString(),
				cnt = 1
			}, true);
		}

		this._readyForReset = true;
		if (this._needsReset)
		{
			this.ResetBar(false);
		}
	}

	public enum ExpTextMode
	{
		Points,
		Percent,
		PercentFloat
	}
}
