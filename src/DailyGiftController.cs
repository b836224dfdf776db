/*
 * Decides when the daily gift can be collected and grants it. DailyHourlyGiftController.Update
 * calls BUpdate, which runs at most about once a second unless _dirty is set. BUpdate picks one of
 * four states from tuning data, server time, loaded save data and the Gold Pass gate, and SetState
 * shows the matching button. _IsGiftReady compares server UTC time with _nextCollectionTime, which
 * the save-load callback, the first-session path, ResetCollectTime and each grant set. GetGift
 * pays base times VIP bonus through one of four presentation flows, and
 * SetUpWheelDataAndGrantPrize draws a weighted wheel prize; both move lastDayPlayed and the streak
 * forward, then save.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
public class DailyGiftController : MonoBehaviour
{

    /// <summary>
    /// Set in Start and cleared in OnDestroy only if it still points at this object, so destroying
    /// an older instance does not unset a newer one.
    /// </summary>
    public static DailyGiftController instance;
    [SerializeField]
    TextBoxProxy _text;
    [SerializeField]
    GameObject _coinSource;
    /// <summary>
    /// Selects the coin-pile flow in GetGift, but only when neither the classic flow nor the
    /// daily-bonus-window flow is taken first.
    /// </summary>
    [SerializeField]
    bool _usePile = false;
    [SerializeField]
    GameObject[] _multiplierBars;
    [SerializeField]
    string _displayTextValue = "COLLECT!";
    [SerializeField]
    string _loadingTextValue = "LOADING!";
    [SerializeField]
    bool _useDailyBonusWindow;

    [Header("On State")]
    [SerializeField]
    private Button _onButton;
    [SerializeField]
    DailyGiftAndMultiplier _onGiftAndMultiplier;
    [SerializeField]
    TextBoxProxy _onText;

    [Header("Off State")]
    [SerializeField]
    private Button _offButton;
    public CanvasGroup _offGiftCg;

    [SerializeField]
    DailyGiftAndMultiplier _offGiftAndMultiplier;
    [SerializeField]
    string _offTextPretext;
    public TextBoxProxy _offText;

    [Header("Locked State")]
    [SerializeField]
    GameObject _lockedButton;
    [SerializeField]
    TextBoxProxy _lockedText;

    [Header("Loading State")]
    [SerializeField]
    GameObject _loadingButton;
    [SerializeField]
    TextBoxProxy _loadingText;
    public enum State
    {
        Loading,
        On,
        Off,
        Locked
    }

    [SerializeField]
    FCSoundClip _giveSound;

    public Vector3 _iPhoneXDailyGiftBarOffset;
    public Vector3 _iPhoneXDailyGiftBarScale = Vector3.one;

    public event System.Action OnGiftCollected;

    /// <summary>
    /// _prizes, _winningIndex, _totalBonus and _gotReturnBonus hold the result of the last wheel
    /// draw made by SetUpWheelDataAndGrantPrize; _prizes is rebuilt by ParseWeightsFile.
    /// </summary>
    public List<BonusWheelPrize> _prizes { get; set; }
    public int _winningIndex { get; set; }
    public double _totalBonus { get; set; }
    public bool _gotReturnBonus { get; set; }
    public float _jackpotAmount { get; set; }
    /// <summary>
    /// Recomputed by BUpdate; only this class can set it.
    /// </summary>
    public State _currentState { get; private set; }

    [Header("Misc")]

    public bool _checkedDailyBonus;
    /// <summary>
    /// Weighted bag of prize indices built by ParseWeightsFile; each Next call draws one index.
    /// </summary>
    private URandom.ShuffleBagCollection<int> _prizeWeights;

    public bool _CollectingGift { get { return _isCollectingGift; } }
    /// <summary>
    /// True from the start of a GetGift grant until GetBonus_Complete; it keeps the button in the
    /// On state and blocks a second grant.
    /// </summary>
    protected bool _isCollectingGift = false;

    /// <summary>
    /// Whole seconds of unscaled time at the last full BUpdate, used to throttle it to once per
    /// second.
    /// </summary>
    protected float _prevUpdateSec = 0;

    /// <summary>
    /// Stays DateTime.MinValue until the save-load callback, the first-session path,
    /// ResetCollectTime or a grant sets it.
    /// </summary>
    public DateTime _nextCollectionTime = DateTime.MinValue;
    /// <summary>
    /// In UTC, so a value stored as local and one stored as UTC compare alike with the server's UTC
    /// time.
    /// </summary>
    public DateTime _NextCollectionTime { get { return _nextCollectionTime.ToUniversalTime();} }

    /// <summary>
    /// Players whose XP level is below _lowLevelBonusLevel get wheel prizes redrawn until the prize
    /// is at least _lowLevelBonusMultiplierLimit times dailyBase and is not index 0; a level of 0
    /// turns this off.
    /// </summary>
    private int _lowLevelBonusLevel = 0;
    private float _lowLevelBonusMultiplierLimit = 0;

    /// <summary>
    /// Not a pure read: on the first session it may set _nextCollectionTime or the saved
    /// lastDayPlayed. It returns false until tuning data, server time and save data exist, and
    /// while the Gold Pass gate is on for a player without the pass.
    /// </summary>
    public bool _IsGiftReady
    {
        get
        {
            if (!TuningDataManager.instance._tuningDataDownloaded || !ServerTimeManager.instance._hasServerTime)
            {
                return false;
            }

            PersistedData pd = DataPersister.instance._data;
            if (pd == null) return false;

            if (!_checkedDailyBonus)
            {
                _checkedDailyBonus = true;
            }

            if (!pd.HasGoldPass() && GoldPassDialog._goldPassOn) return false;

            // On the first session with _giveDailyGiftOnFirstSession, the _isDorbetorOrCymerio
            // setting makes the gift due at once by setting the next time to now; otherwise the
            // gift waits until lastSlotMachine in the log is non-empty. Without that setting, an
            // unset lastDayPlayed starts the clock, so the gift comes one day later.
            if (pd.numSessions <= 1)
            {
                if (GameSettings.instance._giveDailyGiftOnFirstSession)
                {
                    if (GameSettings.instance._isDorbetorOrCymerio)
                    {
                        if (!HelperMethods.IsSet(_nextCollectionTime))
                        {
                            _nextCollectionTime = ServerTimeManager.instance.GetServerTimeLocal();
                        }
                    }
                    else
                    {
                        string s = DataPersister.instance._log.lastSlotMachine;
                        if (string.IsNullOrEmpty(s))
                        {
                            return false;
                        }
                    }
                }
                else if (!HelperMethods.IsSet(pd.lastDayPlayed))
                {
                    pd.lastDayPlayed = ServerTimeManager.instance.GetServerTimeLocal();
                    _nextCollectionTime = pd.lastDayPlayed.AddDays(1);
                }
            }

            // Both sides are UTC: a next time of 10:00 UTC against a server now of 09:59 UTC gives
            // false.
            return ServerTimeManager.instance.GetServerTimeUtcNow() >= _NextCollectionTime;
        }
    }

    /// <summary>
    /// Makes the gift due now. lastDayPlayed becomes yesterday, so the wheel path counts a
    /// returning streak, and the next collection time becomes the current server time.
    /// </summary>
    public void ResetCollectTime()
    {
        DateTime serverTime = ServerTimeManager.instance.GetServerTimeLocal();
        DataPersister.instance._data.lastDayPlayed = serverTime.AddDays(-1);
        _nextCollectionTime = serverTime;
    }

    // Use this for initialization
    void Start()
    {
        // Forces the first BUpdate to do a full redraw, showing the loading button until data
        // arrives.
        _dirty = true;
        _currentState = State.Loading;

        instance = this;

        if (_onButton == null)
        {
            FC.Debug.LogError("[DailyGiftController] _onButton null reference");
        }
        if (_offButton == null)
        {
            FC.Debug.LogError("[DailyGiftController] _offButton null reference");
        }
        if (_loadingButton == null)
        {
            FC.Debug.LogError("[DailyGiftController] _loadingButton null reference");
        }

        // Once save data loads, the next collection is one day after the last day played,
        // converted to UTC; for example, midnight on one day gives midnight the next day. The
        // multiplier label is also refreshed and a redraw requested.
        DataPersister.instance.AddOnDataLoadedCallback(pd => 
        {
            _nextCollectionTime = pd.lastDayPlayed.AddDays(1).ToUniversalTime();
            SetDailyGiftMultiplierText();
            _dirty = true;
        });
    }

    /// <summary>
    /// A streak outside 0 to 6 is reset to 0 before it indexes the day-to-multiplier table; a table
    /// entry of 2 shows "2X" on both gift widgets.
    /// </summary>
    public void SetDailyGiftMultiplierText()
    {
        PersistedData pd = DataPersister.instance._data;
        if (pd.daysPlayedInARow < 0 || pd.daysPlayedInARow >= 7)
        {
            pd.daysPlayedInARow = 0;
        }
        _onGiftAndMultiplier._multiplier.text = DailyBonusDialog._dayToMultplier[pd.daysPlayedInARow] + "X";
        _offGiftAndMultiplier._multiplier.text = _onGiftAndMultiplier._multiplier.text;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// _dirty forces the next BUpdate and SetState to redraw fully; _lastState is the state last
    /// drawn.
    /// </summary>
    bool _dirty;
    State _lastState;

    void OnEnable()
    {
        // Re-enabling requests a full redraw, so the view catches up on anything that changed
        // while it was disabled.
        _dirty = true;
    }


    /// <summary>
    /// Unless dirty, work runs only once the whole-second value of unscaled time passes the stored
    /// one, and only after tuning data is downloaded. For example, stored 12 with time 12.7 skips,
    /// while time 13.0 runs.
    /// </summary>
    public void BUpdate()
    {
        if (!_dirty)
        {
            bool recalculate = _prevUpdateSec < (uint)Time.unscaledTime;
            if (!recalculate || !TuningDataManager.instance._tuningDataDownloaded) return;
        }

        // Loading lasts until all services and save data are ready. The gift states apply when the
        // player has the Gold Pass or the gate is off; otherwise the state is Locked. A grant in
        // progress stays On even after _IsGiftReady turns false.
        if (TuningDataManager.instance == null ||
            ServerTimeManager.instance == null || !ServerTimeManager.instance._hasServerTime ||
            !DataPersister.instance._loadedData)
        {
            _currentState = State.Loading;
        }
        else if (DataPersister.instance._data.HasGoldPass() || !GoldPassDialog._goldPassOn)
        {
            if (_IsGiftReady || _isCollectingGift)
            {
                _currentState = State.On;
            }
            else
            {
                _currentState = State.Off;
            }
        }
        else
        {
            _currentState = State.Locked;
        }
        SetState(_currentState);

        // Stored as a whole second, so the next check runs from the following second.
        _prevUpdateSec = (uint)Time.unscaledTime;
    }

    /// <summary>
    /// When nothing is dirty and the state is unchanged, only the Off countdown text is refreshed.
    /// Otherwise exactly one of the four buttons is activated and its text set.
    /// </summary>
    void SetState(State state)
    {
        if (_dirty == false)
        {
            if (state == _lastState)
            {
                if (state == State.Off)
                {
                    _offText.text = _offTextPretext + TimeSpanToString(TimeToNextGift());
                }
                return;
            }
        }

        // Cleared here so the next unchanged call takes the cheap path above.
        _lastState = state;
        _dirty = false;

        switch (state)
        {
            case State.Loading:
                _loadingButton.SetActive(true);
                _loadingText.text = _loadingTextValue;
                _onButton.gameObject.SetActive(false);
                _offButton.gameObject.SetActive(false);
                _lockedButton.SetActive(false);
                break;

            case State.On:
                _onButton.gameObject.SetActive(true);
                _onText.text = _displayTextValue;
                _loadingButton.SetActive(false);
                _offButton.gameObject.SetActive(false);
                _lockedButton.SetActive(false);
                break;

            case State.Off:
                _offButton.gameObject.SetActive(true);
                _offText.text = _offTextPretext + TimeSpanToString(TimeToNextGift());
                _onButton.gameObject.SetActive(false);
                _loadingButton.SetActive(false);
                _lockedButton.SetActive(false);
                break;

            case State.Locked:
                _lockedButton.SetActive(true);
                _lockedText.text = "Gold Pass";
                _onButton.gameObject.SetActive(false);
                _loadingButton.SetActive(false);
                _offButton.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// A span under five minutes shows minutes and seconds, e.g. "4m 30s". A span with whole days
    /// shows "1d 2h 3m"; anything else shows "3h 20m". A negative span has TotalMinutes under 5, so
    /// it takes the first format.
    /// </summary>
    public static string TimeSpanToString(TimeSpan ts)
    {
        string retStr = string.Empty;
        if (ts.TotalMinutes < 5)
        {
            retStr = string.Format("{0}m {1}s", ts.Minutes, ts.Seconds);
        }
        else if (ts.Days > 0)
        {
            retStr = string.Format("{0}d {1}h {2}m", ts.Days, ts.Hours, ts.Minutes);          
        }
        else
        {
            retStr = string.Format("{0}h {1}m", ts.Hours, ts.Minutes);
        }
        return retStr;
    }
    public void ButtonClicked_On()
    {
        if (FCSoundClip.IsValid(_giveSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_giveSound);
        }
        GetGift();
    }
    /// <summary>
    /// Tapping the off button opens the IAP screen and tags it with a referral string.
    /// </summary>
    public void ButtonClicked_Off()
    {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        UiManager.instance.ShowIAPScreen();
        IAPScreenV2._refer = "collect_daily_bonus";
    }

    /// <summary>
    /// Positive while waiting; zero or negative once the gift is due.
    /// </summary>
    public TimeSpan TimeToNextGift()
    {
        return _NextCollectionTime - ServerTimeManager.instance.GetServerTimeUtcNow();
    }

    public bool GetGift()
    {
        // Coins spew from _coinSource when it is set, else from this object.
        Transform effectLoc = _coinSource == null ? transform : _coinSource.transform;
        return GetGift(effectLoc, CoinSpewType.NormalReversed);
    }

    /// <summary>
    /// Returns false without granting unless the gift is due and no grant is in progress, tuning
    /// data is downloaded, and, for the window flow, the WindowManager is not blocked.
    /// </summary>
    public bool GetGift(Transform effectSpawnLoc, CoinSpewType spewType, Action onSpewFinish = null)
    {
        if (_IsGiftReady && !_isCollectingGift)
        {
            if (!TuningDataManager.instance._tuningDataDownloaded)
            {
                FC.Debug.Log("DailyGift.GetGift - trying to open chest but tuning data not downloaded yet.");
                return false;
            }
            if (_useDailyBonusWindow && WindowManager.instance.IsBlocked())
            {
                FC.Debug.Log("Can't show DailyBonusDialog, WindowManager is blocked");
                return false;
            }

            FC.Debug.Log("DailyGift.GetGift - opening chest!");
            _isCollectingGift = true;

            DateTime date = ServerTimeManager.instance.GetServerTimeLocal().Date;
            // R stays 0 here, so the total is B, or B times the VIP daily gift multiplier at VIP
            // level above 0. For example, B 1000 and multiplier 1.5 give Rmult 1500 - 1000 = 500
            // and a total of 1500.
            float B = TuningDataManager._data.dailyBase;
            float R = 0;
            float Rmult = 0;
            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
            {
                Rmult = (B + R) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
                Rmult -= B;
                Rmult -= R;
            }

            float totalBonus = B + Rmult + R;

            // The next collection is the start of tomorrow's server-local date, so a gift taken at
            // 23:00 is due again at midnight, not 24 hours later.
            DataPersister.instance._data.lastDayPlayed = date;
            _nextCollectionTime = date.AddDays(1);
            _dirty = true;

            TrackingEvent te = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus);
            te.coin_source = (ulong)totalBonus;
            // The tracked day is the streak before it is incremented below, plus one.
            te.val = DataPersister.instance._data.daysPlayedInARow + 1;
            TrackingEngine.UploadEvent(te);
            SpinTracking.AddedCoinsToBankEvent(totalBonus, TrackingEventType.daily_bonus.ToString());

            bool willAddRegularWinMessage = true;

            // Exactly one presentation flow runs: classic without lights, then the daily bonus
            // window, then the coin pile, else the coin-spew loop. Adding onSpewFinish to
            // GetBonus_Complete runs the completion first, and a null onSpewFinish leaves just the
            // completion.
            if (GameSettings.instance._isClassic && !GameSettings.instance._isLights)
            {
                FC.Debug.Log("DailyGift.GetGift - Classic flow");
                Brain.instance._credits.AddCredits(totalBonus, true, CreditBalanceModel.Giver.SlotMachineWin, totalBonus / 10.0f);
                SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(totalBonus, totalBonus / 10.0f));
                HelperMethods.CallAfterDelay(GetBonus_Complete + onSpewFinish);
            }
            else if (_useDailyBonusWindow)
            {
                FC.Debug.Log("DailyGift.GetGift - _useDailyBonusWindow flow");
                UiManager.instance.ShowDailyBonusWindow();
                if (DailyBonusDialog.instance != null)
                {
                    // The dialog receives the base total, the streak and the current coin count,
                    // and the credits granted are the dialog's TotalBonus rather than totalBonus.
                    DailyBonusDialog.instance.SetData(totalBonus, DataPersister.instance._data.daysPlayedInARow, (double)DataPersister.instance._data.numCoins, _offGiftAndMultiplier);
                    Brain.instance._credits.AddCredits(DailyBonusDialog.instance.TotalBonus, false, CreditBalanceModel.Giver.SlotMachineWin);
                }
                // This flow has its own dialog, so no floating win amount is added.
                willAddRegularWinMessage = false;
            }
            else if (_usePile)
            {
                FC.Debug.Log("DailyGift.GetGift - CoinPile flow");
                // Credits and the pile explosion use a delay of 0.4 while the completion uses 0.3,
                // so the collecting flag clears before the coins are added.
                HelperMethods.CallAfterDelay(() => 
                {
                    Brain.instance._credits.AddCredits(totalBonus, true, CreditBalanceModel.Giver.SlotMachineWin);

                    CoinPileController pile = SpewManager.instance._pile;
                    pile.ToggleWindZone(true);
                    pile.SetTarget(CreditBalance.instanceTotalCredits._coinTarget.position);
                    pile.Explode(1.0f, effectSpawnLoc.position, "FSW", 106, false);
                }, 0.4f);

                HelperMethods.CallAfterDelay(GetBonus_Complete + onSpewFinish, 0.3f);
            }
            else
            {
                FC.Debug.Log("DailyGift.GetGift - SpewCoinsLoop flow");
                Brain.instance._credits.AddCredits(totalBonus, false, CreditBalanceModel.Giver.SlotMachineWin);

                SpewManager.instance.SpewCoinsLoop(2f, effectSpawnLoc, Vector3.zero, CreditBalance.instanceTotalCredits, default(Vector3), totalBonus, true, true);
                HelperMethods.CallAfterDelay(GetBonus_Complete + onSpewFinish, 2.0f);
            }

            if (RegularWinMessages.instance != null && willAddRegularWinMessage)
            {
                // Offset places the win text below and in front of where the coins spew from.
                RegularWinMessages.instance.ShowWinAmount(totalBonus, effectSpawnLoc.position + new Vector3(0, -50, -550), 1.15f, 3.0f, 2.8f);
            }

            // The streak advances and wraps after the seventh day: 6 becomes 7, which resets to 0.
            DataPersister.instance._data.daysPlayedInARow++;
            if (DataPersister.instance._data.daysPlayedInARow >= 7)
            {
                DataPersister.instance._data.daysPlayedInARow = 0;
            }
            DataPersister.instance.SaveData(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fires OnGiftCollected, clears the collecting flag so BUpdate can move to Off, and copies the
    /// off widget's multiplier label onto the on widget.
    /// </summary>
    public void GetBonus_Complete()
    {
        if (OnGiftCollected != null)
        {
            OnGiftCollected.Invoke();
        }
        _isCollectingGift = false;
        _onGiftAndMultiplier._multiplier.text = _offGiftAndMultiplier._multiplier.text;
    }

    /// <summary>
    /// Rebuilds the prize table from tuning data. The streak grows when lastDayPlayed was
    /// yesterday's server-local date, applying dailyReturningMultiplier, or resets to 0 otherwise.
    /// It then draws an index and grants prize value × VIP multiplier × return multiplier, e.g.
    /// 2000 × 1.5 × 2 = 6000.
    /// </summary>
    public void SetUpWheelDataAndGrantPrize()
    {
        ParseWeightsFile(TuningDataManager._data._dailyWheelData);

        float mult = Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();

        float multDailyBonus = 1.0f;
        DateTime date = ServerTimeManager.instance.GetServerTimeLocal().Date;
        if (DataPersister.instance._data.lastDayPlayed.Date == date.AddDays(-1).Date)
        {
            DataPersister.instance._data.daysPlayedInARow++;
            multDailyBonus = TuningDataManager._data.dailyReturningMultiplier;
            _gotReturnBonus = true;
        }
        else
        {
            DataPersister.instance._data.daysPlayedInARow = 0;
        }
        _winningIndex = _prizeWeights.Next();

        ObscuredInt currLevel = DataPersister.instance._data.xpLevel;

        // For example, dailyBase 1000, limit 1.5 and a prize of 1000 give 1.0 < 1.5, so another
        // index is drawn; index 0 is always redrawn.
        if (_lowLevelBonusLevel > 0 && currLevel < _lowLevelBonusLevel)
        {
            while (((_prizes[_winningIndex]._value / TuningDataManager._data.dailyBase) < _lowLevelBonusMultiplierLimit) ||
                    _winningIndex == 0)
            {
                _winningIndex = _prizeWeights.Next();
            }
        }

        _totalBonus = _prizes[_winningIndex]._value * mult * multDailyBonus;
        Brain.instance._credits.AddCredits(_totalBonus, false, CreditBalanceModel.Giver.SlotMachineWin);

        DataPersister.instance._data.lastDayPlayed = date;
        // Unlike GetGift, this also stores the UTC claim time in bcctd.
        DataPersister.instance._data.bcctd = ServerTimeManager.instance.GetServerTimeUtcNow();
        _nextCollectionTime = date.AddDays(1);

        TrackingEvent te = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus);
        te.coin_source = (ulong)_totalBonus;
        // sub6 carries this object's name.
        te.sub6 = name;
        te.val = DataPersister.instance._data.daysPlayedInARow;
        TrackingEngine.UploadEvent(te);
        SpinTracking.AddedCoinsToBankEvent(_totalBonus, TrackingEventType.daily_bonus.ToString());
        DataPersister.instance.SaveData(true);
    }

    /// <summary>
    /// Expects at least three non-empty lines: comma-separated prize multiples of dailyBase, their
    /// integer weights in the same order, and "level,limit" for the low-level redraw. For example,
    /// "1,2,5", "50,30,20", "10,1.5" with dailyBase 1000 give prizes 1000, 2000 and 5000 at odds
    /// 50:30:20. Empty data leaves the previous table in place.
    /// </summary>
    private void ParseWeightsFile(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        string[] dataLines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        string[] prizeLine = dataLines[0].Split(',');
        string[] weightLine = dataLines[1].Split(',');
        string[] lowLevelLine = dataLines[2].Split(',');

        // A third line with fewer than two fields keeps the old table and logs an error.
        if (lowLevelLine.Length >= 2)
        {
            // The new bag draws from Brain's random source. Prizes and weights are added index by
            // index, so each bag value indexes _prizes.
            _prizeWeights = new URandom.ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
            _prizes = new List<BonusWheelPrize>();

            int totalItems = prizeLine.Length;
            for (int i = 0; i < totalItems; i++)
            {
                float prizeMult = float.Parse(prizeLine[i]);
                _prizes.Add(new BonusWheelPrize(prizeMult * TuningDataManager._data.dailyBase));
                _prizeWeights.Add(i, int.Parse(weightLine[i]));
            }

            _lowLevelBonusLevel = int.Parse(lowLevelLine[0]);
            _lowLevelBonusMultiplierLimit = float.Parse(lowLevelLine[1]);
        }
        else
        {
            FC.Debug.LogError("Bad input data.");
        }
    }

    /// <summary>
    /// Draws one million times with the same low-level redraw as SetUpWheelDataAndGrantPrize,
    /// without granting anything, and logs the count and rate per index; 300000 wins gives a rate
    /// of 0.3.
    /// </summary>
    public void TestDailyWheelWeights()
    {
        ParseWeightsFile(TuningDataManager._data._dailyWheelData);

        int[] winCounts = new int[_prizes.Count];
        ObscuredInt currLevel = DataPersister.instance._data.xpLevel;
        for (int i = 0; i < 1000000; i++)
        {
            int winningIndex = _prizeWeights.Next();
            if (_lowLevelBonusLevel > 0 && currLevel < _lowLevelBonusLevel)
            {
                while (((_prizes[winningIndex]._value / TuningDataManager._data.dailyBase) < _lowLevelBonusMultiplierLimit) ||
                        winningIndex == 0)
                {
                    winningIndex = _prizeWeights.Next();
                }
            }
            winCounts[winningIndex] += 1;
        }
        string ret = string.Empty;
        for (int i = 0; i < winCounts.Length; i++)
        {
            ret += "Index: " + i + ", Win Count: " + winCounts[i] + ", Win Rate: " + (winCounts[i] / 1000000.0f) + ", Prize: " + _prizes[i] + "\n";
        }
        FC.Debug.LogError(ret);
    }
}
