/*
 * Drives an on-screen credit counter for one kind of balance, keeping the true amount in
 * _actualCredits and animating the shown number toward it. Awake publishes each counter in a
 * static slot by type. OnFullyLoaded hooks the slot machine's UI load and unload, so spin starts
 * clear the force-stop flag and the total is checked against persisted coins before each spin.
 * AddCredits either jumps the display or queues an amount for the ApplyPendingCredits coroutine,
 * which ticks the shown value over a time from AnimationTimeForWinAmountSpew. UpdateUiText formats
 * every change, and FixRounding snaps the total counter to the persisted coin count when the two
 * are close.
 */
using DG.Tweening;
using UnityEngine;
using FC;
using System.Collections;
using System;

public class CreditBalance : MonoBehaviour
{
    public enum CreditBalanceType
    {
        TotalCredits = 0,
        LastWin = 1,
        BetAmount = 2,
        Other = 3,
        FreeSpin = 4,
        Gems = 5,
    }

    /// <summary>
    /// Selects which static slot Awake fills and which type rules apply: TotalCredits and Gems load
    /// from saved data and bind to the Brain models, LastWin and FreeSpin hide a zero value, and
    /// FreeSpin gets a longer add-animation cooldown.
    /// </summary>
    public CreditBalanceType _type;
	public TextBoxProxy _textBox;
	public Transform _coinTarget;
	/// <summary>
	/// Count-up duration in seconds. Start replaces zero with 1, and ApplyPendingCredits overwrites
	/// it per count-up unless no override is given and the giver is neither a slot win nor Other.
	/// </summary>
	public float _uiUpdateTime;
	public CoinHitAnimation _addAnimation;
    public bool _useAddAnimation = true;
    /// <summary>
    /// Prefix and suffix wrapped around the formatted number; both are dropped when the number text
    /// is empty.
    /// </summary>
    public string _preText = string.Empty;
    public string _postText = string.Empty;
    /// <summary>
    /// Formatting switches checked in UpdateUiText, where Always3 takes precedence over 3, which
    /// takes precedence over the plain shortened form.
    /// </summary>
    public bool _useShortenedNumberNotation;
    public bool _useShortenedNumberNotation3;
    public bool _useShortenedNumberNotationAlways3;

    private double __displayedCredits;
    /// <summary>
    /// Shown value; the setter clamps negatives to zero, so a count below zero stops at 0.
    /// </summary>
    public double _displayedCredits
    {
        get
        {
            return __displayedCredits;
        }
        set
        {
            __displayedCredits = value < 0 ? 0 : value;
        }
    }
    
    /// <summary>
    /// True balance, held as an anti-cheat obscured double; the display animates toward it.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble _actualCredits { get; set; }
    /// <summary>
    /// Amount still to be shown, recomputed each tick as true minus shown; zero means the display
    /// has caught up.
    /// </summary>
    public double _pendingCredits { get; set; }
    /// <summary>
    /// True while ApplyPendingCredits runs. AddCredits and CountDown start a new coroutine only
    /// when it is false, and Update watches it change to play the add animation.
    /// </summary>
    public bool _uiIsUpdating { get; set; }
    /// <summary>
    /// When set, the running count-up jumps to its end on the next tick. OnSpinStart, Reset,
    /// OnDisable and OnReParent clear it; while it stays set, any new count-up also finishes at
    /// once.
    /// </summary>
    public bool _uiUpdateForceStop { get; set; }
    /// <summary>
    /// Value the count-up started from. Immediate additions during a count-up shift it, so the end
    /// point moves with _actualCredits.
    /// </summary>
    public double _animStartCredits { get; set; }
    /// <summary>
    /// Raised after every completed ApplyPendingCredits run.
    /// </summary>
    public event Action OnApplyPendingCredits;

    public const float DEFAULT_COUNTUP_TIME = 2;
    /// <summary>
    /// One counter per type, filled in Awake; the last counter of a type to wake takes the slot.
    /// </summary>
    public static CreditBalance instanceTotalCredits;
    public static CreditBalance instanceLastWin;
    public static CreditBalance instanceBetAmount;
    public static CreditBalance instanceFreeSpin;
    public static CreditBalance instanceGems;

    /// <summary>
    /// Set by AddStartCredits and applied once in Start for types that do not load from saved data,
    /// so it must be set before Start runs.
    /// </summary>
    private double _startingCredits;
    /// <summary>
    /// Last _uiIsUpdating value seen by Update, used to detect when a count-up begins.
    /// </summary>
    private bool _prevUIIsUpdating;

    private static Action<UiManagerSlotMachine> OnSlotMachineLoadBound;
    private static Action<UiManagerSlotMachine> OnSlotMachineUnloadBound;
    private static Action OnSpinStartTotalCreditsBound;
    private static Action OnSpinStartLastWinBound;
    
    /// <summary>
    /// Besides filling the static slot, TotalCredits and Gems make this counter the view of the
    /// matching Brain model, and a positive bet-text font override caps the bet text size.
    /// </summary>
    private void Awake()
    {
        switch (_type)
        {
            case CreditBalanceType.LastWin:
                instanceLastWin = this;
                break;
            case CreditBalanceType.TotalCredits:
                instanceTotalCredits = this;
                Brain.instance._credits._view = this;
                break;
            case CreditBalanceType.BetAmount:
                instanceBetAmount = this;
                if (GameSettings.instance._betTextFontSizeOverride > 0) {
                    _textBox.MaxSize = GameSettings.instance._betTextFontSizeOverride;
                }
                break;
            case CreditBalanceType.FreeSpin:
                instanceFreeSpin = this;
                break;
            case CreditBalanceType.Gems:
                instanceGems = this;
                Brain.instance._gems._view = this;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Needs SlotMachine.instance to exist; it wires the machine UI's load and unload events to the
    /// static handlers below.
    /// </summary>
    public static void OnFullyLoaded()
    {
        SlotMachine.instance.OnLoadUi += OnSlotMachineLoad;
        SlotMachine.instance.OnUnloadUi += OnSlotMachineUnload;
    }

    /// <summary>
    /// Logs an error when the total counter's true value and the persisted coin count differ by
    /// more than 1. For example, 1000 against 998.5 gives 1.5 and is logged. The check is skipped
    /// while a count-up runs or free-spin visuals are on.
    /// </summary>
    public static void CheckModelViewBalanceMatch()
    {
        if (!instanceTotalCredits._uiIsUpdating && !SlotMachine.instance._inFreeSpinModeVfx)
        {
            var diff = (double)instanceTotalCredits._actualCredits - (double)DataPersister.instance._data.numCoins;
            if (System.Math.Abs(diff) > 1)
            {
                FC.Debug.LogError("Model/View Credit Mismatch! Model: " + DataPersister.instance._data.numCoins + ", View: " + instanceTotalCredits._actualCredits);
            }
        }
    }

    /// <summary>
    /// Subscribes all four counters to spin start so each clears its force-stop flag, and runs the
    /// mismatch check before each spin. All four static instances must be set by this point.
    /// </summary>
    private static void OnSlotMachineLoad(UiManagerSlotMachine ui)
    {        
        SlotMachine.instance.OnSpinStart += instanceTotalCredits.OnSpinStart;
        SlotMachine.instance.OnSpinStart += instanceLastWin.OnSpinStart;
        SlotMachine.instance.OnSpinStart += instanceFreeSpin.OnSpinStart;
        SlotMachine.instance.OnSpinStart += instanceGems.OnSpinStart;
        SlotMachine.instance._model.OnBeforeSpinStart += CreditBalance.CheckModelViewBalanceMatch;
    }

    private static void OnSlotMachineUnload(UiManagerSlotMachine ui)
    {
        //Check _instances, because this method may be called on scene load, at a time the the ui-manager has not been constructed.
        if (SlotMachine.instance != null)
        {
            if (instanceTotalCredits != null)
            {
                SlotMachine.instance.OnSpinStart -= instanceTotalCredits.OnSpinStart;
            }
            if (instanceLastWin != null)
            {
                SlotMachine.instance.OnSpinStart -= instanceLastWin.OnSpinStart;
            }
            if (instanceFreeSpin != null)
            {
                SlotMachine.instance.OnSpinStart -= instanceFreeSpin.OnSpinStart;
            }
            if (instanceGems != null)
            {
                SlotMachine.instance.OnSpinStart -= instanceGems.OnSpinStart;
            }
            SlotMachine.instance._model.OnBeforeSpinStart -= CreditBalance.CheckModelViewBalanceMatch;
        }
        // Runs one last mismatch check as the machine UI unloads.
        if (SlotMachine.instance != null && instanceTotalCredits != null)
        {
            CheckModelViewBalanceMatch();
        }
    }

	/// <summary>
	/// Finalises any count-up. It shows the true value, clears the pending amount and both flags,
	/// snaps the total to persisted coins if close and stops the add animation, so the counter is
	/// consistent when enabled again.
	/// </summary>
	void OnDisable()
	{
        _displayedCredits = _actualCredits;
        _pendingCredits = 0;
        _uiIsUpdating = false;
        _uiUpdateForceStop = false;
        if (FixRounding())
        {
            UpdateUiText();
        }
        if (_useAddAnimation && _addAnimation != null)
        {
            _addAnimation.Stop();
        }
	}
	
	void Start ()
	{
		// Total and Gems take their values from persisted data, waiting for DataPersister if it
		// does not exist yet. Other types start from zero plus any starting credits.
		if (_type == CreditBalanceType.TotalCredits || _type == CreditBalanceType.Gems)
		{
			if (DataPersister.instance == null)
			{
				StartCoroutine(WaitForDataPersisterCor());
			}
			else
			{
				DataPersister.instance.AddOnDataLoadedCallback (LoadFromSavedData);
			}
		}
		else
		{
			Reset();
			if (_startingCredits > 0)
			{
                AddCredits(_startingCredits, true);
			}
		}
		// The count-up percent divides by this duration, so a zero duration is replaced with 1
		// second.
		if (Mathf.Approximately(_uiUpdateTime, 0))
		{
			_uiUpdateTime = 1;
		}
	}
	
	/// <summary>
	/// Checks once per frame until DataPersister exists, then registers for the data-loaded
	/// callback.
	/// </summary>
	IEnumerator WaitForDataPersisterCor()
	{
		while(DataPersister.instance == null)
		{
			yield return 1;
	    }
	    DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
	}

	/// <summary>
	/// Replaces the balance with the saved coin or gem count, applied at once with no animation;
	/// other types are only reset.
	/// </summary>
	public void LoadFromSavedData(PersistedData d)
	{
		Reset ();
        switch (_type)
        {
            case CreditBalanceType.TotalCredits:
                AddCredits(d.numCoins, true);
                break;
            case CreditBalanceType.Gems:
                AddCredits(d.numGems, true);
                break;
            default:
                break;
        }
	}

	/// <summary>
	/// Zeroes all amounts and flags and refreshes the text. For LastWin it also kills DOTween
	/// tweens whose id is the LastWin counter's instance id.
	/// </summary>
	public void Reset()
	{
        _pendingCredits = 0;
        _actualCredits = 0;
		_displayedCredits = 0;
		_uiIsUpdating = false;
		_uiUpdateForceStop = false;
		
		if (_type == CreditBalanceType.LastWin)
		{
			DOTween.Kill(instanceLastWin.GetInstanceID());
		}
		UpdateUiText();
	}

    public void AddStartCredits(double credits)
    {
        _startingCredits = credits;
    }

    public double GetCredits()
    {
        return _actualCredits;
    }
	
	/// <summary>
	/// Always adds amt to the true value, so a negative amt subtracts. With immediately, the
	/// display jumps to the new value unless a count-up is running. Otherwise amt joins
	/// _pendingCredits, and a count-up starts if none is running and the object is active. A
	/// running count-up keeps the difference it started with, so a later queued amount appears in
	/// its final snap to _actualCredits.
	/// </summary>
	public void AddCredits(double amt, bool immediately = false, bool playCoinSounds = false, CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.SlotMachineWin, string preText = "", double betOverride = 0, float timeOverride = 0, bool forceNonClassic = false, bool spinWhenComplete = false)
	{
		_actualCredits += amt;

        // An empty preText argument keeps the current prefix.
        _preText = preText == string.Empty ? _preText : preText;

        if (immediately)
		{
            if (!_uiIsUpdating)
            {
                _displayedCredits = _actualCredits;
                FixRounding();
                UpdateUiText();
            }
            else
            {
                // Shifting the start keeps the running count-up's end on the new total. With start
                // 100, difference 50 and true value 150, adding 20 makes the true value 170 and
                // the start 120, so the count ends at 120 + 50 = 170.
                _animStartCredits += amt;
            }
			if (_useAddAnimation && _addAnimation != null)
			{
                _addAnimation.Stop();
			}
		}
		else
		{
            _pendingCredits += amt;
			if (!_uiIsUpdating && gameObject.activeInHierarchy)
			{
                StartCoroutine(ApplyPendingCredits(playCoinSounds, giver, betOverride, timeOverride, forceNonClassic, spinWhenComplete));
			}
		}
	}

    public void SetPreText(string prefix, bool updateText = true)
    {
        _preText = prefix;
        if (updateText)
        {
            UpdateUiText();
        }
    }

    public void SetText(string val)
    {
        TextBoxProxy.SafeSetText(_textBox, val);
    }

    /// <summary>
    /// Sets the true value to zero and either clears the display at once or animates it down. The
    /// count-up difference is then negative, so the count runs backwards.
    /// </summary>
    public void CountDown(bool immediately = false)
    {
        _actualCredits = 0;
        if (immediately)
        {
            _displayedCredits = 0;
            UpdateUiText();
            return;
        }
        if (!_uiIsUpdating && gameObject.activeInHierarchy)
        {
            StartCoroutine(ApplyPendingCredits(false, CreditBalanceModel.Giver.SlotMachineWin));
        }
    }

    /// <summary>
    /// Makes the running count-up finish on its next tick and stops the add animation, passing
    /// immediately on to the animation's Stop.
    /// </summary>
    public void StopCreditsAnimation(bool immediately = false)
    {
        _uiUpdateForceStop = true;
        if (_useAddAnimation && _addAnimation != null)
        {
            _addAnimation.Stop(immediately);
        }
    }
    
    /// <summary>
    /// Stopping every coroutine can leave a count-up cut off partway, so when credits are still
    /// pending the display is set to the true value here.
    /// </summary>
    public void OnReParent()
    {
        this.StopAllCoroutines();
        _uiIsUpdating = false;
        _uiUpdateForceStop = false;
        if (_pendingCredits > 0)
        {
            _displayedCredits = _actualCredits;
            _pendingCredits = 0;
            FixRounding();
            UpdateUiText();
        }
    }
    
	/// <summary>
	/// Moves _displayedCredits from its current value to _actualCredits in ticks, waiting between
	/// ticks, until nothing is pending. The difference to cover is fixed when the coroutine starts.
	/// </summary>
	IEnumerator ApplyPendingCredits(bool playCoinSounds, CreditBalanceModel.Giver giver, double betOverride = 0, float timeOverride = 0, bool forceNonClassic = false, bool spinWhenComplete = false)
	{
		if (_type == CreditBalanceType.LastWin)
		{
			// For LastWin, DOTween tweens with id "dr" are killed before counting.
			DOTween.Kill("dr");
		}

		_uiIsUpdating = true;
		var timeStart = Time.time;
		_animStartCredits = _displayedCredits;
		var creditDiff = _actualCredits - _displayedCredits;
        // Duration choice: an explicit time override wins; slot wins or a bet override use the
        // win-size table; Other uses 2 seconds; any other giver keeps the previous duration.
        if (timeOverride > 0)
        {
            _uiUpdateTime = timeOverride;
        }
        else if (giver == CreditBalanceModel.Giver.SlotMachineWin || betOverride > 0)
        {
            _uiUpdateTime = CreditBalance.AnimationTimeForWinAmountSpew(Mathf.Abs((float)creditDiff), betOverride);
        }
        else if (giver == CreditBalanceModel.Giver.Other)
        {
            _uiUpdateTime = DEFAULT_COUNTUP_TIME;
        }
        var lastPlayCoinsSoundsTime = Time.time;
        if (playCoinSounds)
        {
            // Lights and Cymerio start one looping coin sound for the whole duration. Every
            // non-Lights theme also plays single coin hits inside the loop, at most one per 0.1
            // seconds.
            if (GameSettings.instance._isLights || GameSettings.instance._isCymerio)
            {
                SpewManager.instance.LoopCoinAudio(_uiUpdateTime);
            }
		}
		while(true)
		{
			// Linear fraction of elapsed time. It can pass 1 when a tick runs late, which the
			// percent >= 1 check handles. When squared below, halfway through 0.5 becomes 0.25, so
			// only a quarter of the difference is shown.
			var percent = (Time.time - timeStart) / _uiUpdateTime;
            if (GameSettings.instance != null && (!GameSettings.instance._isClassic || GameSettings.instance._isLights))
            {
                //Perform parabolic animation, start slow, speed up at the end.
                percent *= percent;
            }
            if (playCoinSounds && !GameSettings.instance._isLights && Time.time - lastPlayCoinsSoundsTime > 0.1f)
            {
                AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, 0,  SpewManager.instance._coinHitVolume);
                lastPlayCoinsSoundsTime = Time.time;
            }

            if (_uiUpdateForceStop)
            {
                percent = 1;
            }
            double newDisplayedCredits;

            //Classic rounds the count-up time to a multiple of their bet size...This is to ensure the counter finishes on a increment of their bet amount...Not sure why
            if (giver == CreditBalanceModel.Giver.SlotMachineWin && GameSettings.instance != null && GameSettings.instance._isClassic && !forceNonClassic && !GameSettings.instance._isLights)
            {
                // Steps the classic count in whole bets. With difference 500, bet 50 and percent
                // 0.3, the difference so far is 150, Round(150 / 50) + 1 = 4, and the display
                // shows start + 200. Once a step passes the true value, percent is forced to 1.
                var diff = creditDiff * percent;
                var bet = betOverride > 0 ? betOverride : (double)SlotMachine.instance._model._lastBetAmount;
                if (bet > 0)
                {
                    var businessLogic = System.Math.Round(diff / bet) + 1;
                    newDisplayedCredits = _animStartCredits + (businessLogic * bet);
                }
                else
                {
                    // Without a known bet, the classic path counts smoothly like the other themes.
                    newDisplayedCredits = _animStartCredits + diff;
                }

                if (newDisplayedCredits > _actualCredits)
                {
                    percent = 1;
                }
            }
            else
            {
                newDisplayedCredits = _animStartCredits + (creditDiff * percent);
            }
            
            // Reaches zero only on the final tick, where the display is set to the true value, or
            // when a step lands exactly on it.
            _pendingCredits = _actualCredits - newDisplayedCredits;
            if (percent >= 1)
            {
                _displayedCredits = _actualCredits;
                _pendingCredits = 0;
            }
            else
            {
                _displayedCredits = newDisplayedCredits;
            }
            UpdateUiText();
			
			// The loop ends as soon as nothing remains to show.
			if (_pendingCredits != 0)
			{
                // Classic ticks once per coin-sound length; other themes tick at the UI manager's
                // configured delay.
                if (GameSettings.instance != null && GameSettings.instance._isClassic && !GameSettings.instance._isLights)
                {
                    yield return new WaitForSeconds(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH);
                }
                else
                {
                    yield return new WaitForSeconds(UiManager.instance._creditBalanceCountupDelaySeconds);
                }
			}
			else
            {
                break;
            }
		}

        // The total counter can finish a few credits away from the persisted count; snapping here
        // corrects the text.
        if (FixRounding())
        {
            UpdateUiText();
        }

        _uiIsUpdating = false;
		_animStartCredits = 0;

        // Optional chained spin once the count-up has finished.
        if (spinWhenComplete)
        {
            SlotMachine.instance.TrySpinAgain();
        }

        if (OnApplyPendingCredits != null)
        {
            OnApplyPendingCredits();
        }
	}

    /// <summary>
    /// Clears a force-stop left from the previous spin so this spin's count-ups animate.
    /// </summary>
    void OnSpinStart()
    {
        _uiUpdateForceStop = false;
    }

	/// <summary>
	/// Starts the add animation when a count-up begins, with a cooldown of the count-up time plus 2
	/// seconds, or 5 for FreeSpin. A count-up ending only updates the remembered state.
	/// </summary>
	void Update ()
	{
		if (_useAddAnimation && _addAnimation != null && _prevUIIsUpdating != _uiIsUpdating)
		{
			if (_uiIsUpdating)
			{
				float extraTime = 2;
				if (_type == CreditBalanceType.FreeSpin)
				{
					extraTime = 5;
				}
				_addAnimation._cooldownTimerDelta = _uiUpdateTime + extraTime;
				_addAnimation.Play();
			}
			_prevUIIsUpdating = _uiIsUpdating;
		}
	}
	
	/// <summary>
	/// Formats the shown value. NaN shows as 0. The plain format truncates and groups digits using
	/// the current culture, so 1234.9 becomes 1,234 under an English culture.
	/// </summary>
	private void UpdateUiText()
	{
        string val;

        if (double.IsNaN(_displayedCredits))
        {
            val = "0";
        }
        else if (_useShortenedNumberNotationAlways3)
		{
			val = HelperMethods.ConvertToShortNumberNotationAlways3(_displayedCredits);
		}
		else if (_useShortenedNumberNotation3)
		{
			val = HelperMethods.ConvertToShortNumberNotation3(_displayedCredits);
		}
        else if (_useShortenedNumberNotation)
        {
            val = HelperMethods.ConvertToShortNumberNotation(_displayedCredits, false);
        }
		else
		{
			val = System.Math.Truncate(_displayedCredits).ToString("N0");
		}
        
        // Only the exact string "0" is hidden; an empty value also drops the prefix and suffix in
        // the SetText call below.
        if (_type == CreditBalanceType.LastWin || _type == CreditBalanceType.FreeSpin)
        {
            if (val == "0")
            {
                //Classic key art "LAST WIN:"" text should not be visible if the last win is 0.
                val = string.Empty;
            }
        }

        SetText(val == string.Empty ? string.Empty : _preText + val + _postText);
	}

    /// <summary>
    /// Applies only to the total counter. When the shown value is within 4 credits of the persisted
    /// coin count, for example 1003 against 1000, it is set to that count and rounded to a whole
    /// number, and the true value and pending amount follow. It returns true when it snapped, so
    /// callers refresh the text.
    /// </summary>
    private bool FixRounding()
    {
        //Only `instanceTotalCredits` should have rounding issues.
        if (this == instanceTotalCredits)
        {
            var diff = _displayedCredits - DataPersister.instance._data.numCoins;
            if (diff >= -4 && diff <= 4)
            {
                _displayedCredits = DataPersister.instance._data.numCoins;
                var newDspC = System.Math.Round(_displayedCredits);
                var diff2 = newDspC - _displayedCredits;
                if (diff2 <= 1 && diff2 >= -1)
                {
                    _displayedCredits = newDspC;
                }
                _actualCredits = _displayedCredits;
                _pendingCredits = 0;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Seconds a win counts up. big_win uses the theme's big-win time minus 0.5. small_win uses the
    /// theme's small-win type for the win-to-bet ratio, with free-spin variants during free-spin
    /// visuals. Classic returns ceil(ratio) coin-sound lengths, or 2 seconds with no bet yet.
    /// Otherwise the table below maps the ratio to seconds, scaled by the coin animation
    /// multiplier: a win of 150 on a bet of 50 is ratio 3, giving 2.5 seconds before scaling.
    /// </summary>
    public static float AnimationTimeForWinAmountSpew(double winAmount, double overrideBetAmount = 0, string tag = "", int winType = -1)
    {
        var themeConfig = SlotMachine.instance._themeConfig;
        if (tag == "big_win")
        {
            return themeConfig.GetBigWinCountUpTime(winType) - 0.5f;
        }

        // A positive override replaces the last spin's bet in the ratio.
        var lastWinSpinBetAmount = overrideBetAmount > 0 ? overrideBetAmount : (double)SlotMachine.instance._model._lastBetAmount;
        var winAmountToSpinBet = (float)(winAmount / lastWinSpinBetAmount);

        if (tag == "small_win")
        {
            if (SlotMachine.instance._inFreeSpinModeVfx)
            {
                var type = themeConfig.GetFSSmallWinType(winAmountToSpinBet);
                return themeConfig.GetFSSMallWinCountUpTime(type);
            }
            else
            {
                var type = themeConfig.GetSmallWinType(winAmountToSpinBet);
                return themeConfig.GetSmallWinCountUpTime(type);
            }
        }
        else if (tag == "small_win" && GameSettings.instance._animationSettings._smallWinCountUpRelativeToBigWin)
        {
            var relativeToBigWinAmount = winAmountToSpinBet / ReelSpinManager.instance._reelSpinList._bigWinAmount;
            var countUp = relativeToBigWinAmount * GameSettings.instance._animationSettings._smallWinCountUpMax;
            return System.Math.Max(GameSettings.instance._animationSettings._smallWinCountUpMin, countUp);
        }
        else if (GameSettings.instance != null && GameSettings.instance._isClassic)
        {
            //HACK: It's possible that credits get awarded on game load. In this case, the bet amount has yet to load. To prevent a crash, use a large fixed number of seconds.
            if (lastWinSpinBetAmount <= 0)
            {
                return DEFAULT_COUNTUP_TIME;
            }
            //Classic dictates that the count-up time is determined by the multiplier of the payout in terms of the spin bet amount, translated directly into time.... Our 4 steps in Atlantis also correlate to a list of dedicated fast audio coin sounds.
            var amount = Mathf.CeilToInt(winAmountToSpinBet);
            // A ratio of 2.4 rounds up to 3, so the time is three coin-sound lengths.
            var coinSecondAdd = amount * AudioPlayer.CLASSIC_COIN_SOUND_LENGTH;
            return coinSecondAdd;
        }
        else if (SlotMachine.instance == null || SlotMachine.instance._model == null || SlotMachine.instance._model._lastBetAmount <= 0)
        {
            return DEFAULT_COUNTUP_TIME;
        }

        // A zero or negative ratio matches no band and keeps this 2.5 seconds.
        float ret = 2.5f;

        //If these values change, then the animations for the payouts will need to change.
        //The payout time will be wasted if these numbers are larger than the animation.
        if (winAmountToSpinBet > 0 && winAmountToSpinBet < .25f)
        {
            ret = 0.5f;
        }
        else if (winAmountToSpinBet >= .25f && winAmountToSpinBet < .50f)
        {
            ret = 0.75f;
        }
        else if (winAmountToSpinBet >= .50f && winAmountToSpinBet < 1)
        {
            ret = 1;
        }
        else if (winAmountToSpinBet >= 1 && winAmountToSpinBet < 2)
        {
            ret = 1.5f;
        }
        else if (winAmountToSpinBet >= 2 && winAmountToSpinBet < 3)
        {
            ret = 2;
        }
        else if (winAmountToSpinBet >= 3 && winAmountToSpinBet < 4)
        {
            ret = 2.5f;
        }
        else if (winAmountToSpinBet >= 4 && winAmountToSpinBet < 5)
        {
            ret = 3;
        }
        else if (winAmountToSpinBet >= 5 && winAmountToSpinBet < 6)
        {
            ret = 10;
        }
        else if (winAmountToSpinBet >= 6 && winAmountToSpinBet < 7.5f)
        {
            ret = 10;
        }
        else if (winAmountToSpinBet >= 7.5f && winAmountToSpinBet < 10)
        {
            ret = 10;
        }
        else if (winAmountToSpinBet >= 10 && winAmountToSpinBet < 20)
        {
            ret = 15;
        }
        else if (winAmountToSpinBet >= 20 && winAmountToSpinBet < 50)
        {
            ret = 15;
        }
        else if (winAmountToSpinBet >= 50)
        {
            ret = 30;
        }

        ret *= GameSettings.instance._coinAnimationTimeMulitiplier;

        return ret;
    }

    /// <summary>
    /// True when the win is more than five times the last bet; 300 on a bet of 50 gives 6.
    /// </summary>
    public static bool PlayCoinsLoopSoundForWinAmount(double winAmount)
    {
        float winAmountToSpinBet = (float)(winAmount / SlotMachine.instance._model._lastBetAmount);
        return winAmountToSpinBet > 5;
    }
}
