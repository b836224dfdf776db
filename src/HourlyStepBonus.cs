/*
 * Runs the hourly bonus collector as a state machine spread over partial files. Loading waits for
 * tuning data, server time and saved data, then moves to Ready or Waiting depending on whether the
 * next collect time has passed. Each state registers enter, update and exit actions in
 * dictionaries during Awake, and assigning BonusState runs the old state's exit before the new
 * state's enter. Collecting advances a saved step counter that fills the bonus slots, stores the
 * collect time, grants coins scaled by tuning data and VIP level, and plays coin and text
 * animations. Collecting the last slot also grants a chest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;

public partial class HourlyStepBonus : MonoBehaviour
{
    private const string HOURLY_BONUS_CHEST_DROP_TABLE_NAME = "hourlycollect";
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no bonus object exists.
    /// </summary>
    public static HourlyStepBonus instance;

    [SerializeField] private RectTransform _rectTransform;

    [Serializable]
    public class BonusSlotData
    {
        public GameObject imgSlot;
        public GameObject imgFill;
        public ParticlePlayer ppFill;
    }

    [SerializeField] private GameObject _bonusBarObject;
    [SerializeField] private GameObject _messageBarObject;
    [SerializeField] private GameObject _loadingObject;
    [Header("Bonuses")]
    [SerializeField] private BonusSlotData[] _bonusSlotData = new BonusSlotData[] { };

    [Header("CoinPile")]
    [SerializeField] private float _coinPileWindForce = -300f;

    [SerializeField] private int _coinPileCoinAmount = 50;
    [SerializeField] private float _coinPileTravelTime = 1.0f;

    [Header("Coin amount")]
    [SerializeField] private float _coinAmountAnimationDuration = 1.75f;

    [SerializeField] private float _coinAmountAnimationOffset = 50.0f;
    [SerializeField] private float _coinAmountAnimationScaleTarget = 2.0f;
    [SerializeField] private float _coinAmountAnimationFadeDelay = 1.55f;
    [SerializeField] private float _coinAmountAnimationFadeDuration = 0.2f;

    private State _state;
    private float _prevUpdateSec;

    [SerializeField] private Transform _coinTransform;
    private CoinPileController _coinPile;
    private float _coinPileMainCache;
    private int _coinPileCoinAmountCache;

    [Header("Message bar")]
    [SerializeField] private TextBoxProxy _textCollect;

    [SerializeField] private TextBoxProxy _textCollectAmount;
    [SerializeField] private TextBoxProxy _textTimer;
    [SerializeField] private ParticlePlayer _clickParticlePlayer;
    [SerializeField] private VFXPlayer _bonusReadyVFXPlayer;

    [Header("Hero collect")]
    [SerializeField] private HeroCollectPersistedData _heroCollectPD;

    [SerializeField] private HeroCollectTuning _heroCollectTuning;
    [SerializeField] private Transform _chestTweenTarget;

    [Header("SFX")]
    [SerializeField] private FCSoundClip _collectSFX;

    private DateTime _lastCollectTime;
    private DateTime _nextCollectTime;
    private const string BONUS_STEP_KEY = "DAILYBONUS_STEP";
    private int _collectStepDefault;

    [SerializeField] private float _iPhoneXOffset = -15;

    /// <summary>
    /// The State*Awake methods fill these; a state with no entry does nothing for that event.
    /// </summary>
    private Dictionary<State, Action> _stateUpdate = new Dictionary<State, Action>();
    private Dictionary<State, Action> _stateEnter = new Dictionary<State, Action>();
    private Dictionary<State, Action> _stateExit = new Dictionary<State, Action>();

    public enum State
    {
        Uninitialized,
        Loading,
        Ready,
        Waiting
    }

    private void Awake()
    {
        instance = this;
        this.DebugAwake();
        this.StateAwake();
    }

    private void Update()
    {
        this.StateUpdate();
    }

    private void OnDisable()
    {
        this.BonusOnDisable();
    }

    private void OnDestroy()
    {
        instance = null;
        this.DebugOnDestroy();
    }

    /// <summary>
    /// Assigning always goes through StateSwitcher, even for the current state, so the exit and
    /// enter actions fire again.
    /// </summary>
    private State BonusState
    {
        set
        {
            this.StateSwitcher(value);
        }
        get
        {
            return this._state;
        }
    }

    /// <summary>
    /// Registration must come before the first assignment, because Loading's enter action is looked
    /// up at that moment; the starting Uninitialized state has no exit action.
    /// </summary>
    private void StateAwake()
    {
        this.StateLoadingAwake();
        this.StateActiveAwake();
        this.StateWaitingAwake();
        this.BonusState = State.Loading;
    }

    private void StateUpdate()
    {
        if (this._stateUpdate.ContainsKey(this.BonusState))
        {
            this._stateUpdate[this.BonusState]();
        }
    }

    private void StateSwitcher(State state)
    {
        if (this._stateExit.ContainsKey(this._state))
        {
            this._stateExit[_state]();
        }

        this._state = state;
        if (this._stateEnter.ContainsKey(this._state))
        {
            this._stateEnter[this._state]();
        }
    }

    /// <summary>
    /// The step lives in the saved key-value collection. A value below zero or above the slot count
    /// is reset to _collectStepDefault and written back through the setter, which also refreshes
    /// the fills. A value equal to the slot count passes the check.
    /// </summary>
    private int _collectStep
    {
        get
        {
            int step = DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(BONUS_STEP_KEY, _collectStepDefault);
            if (step < 0 || step > _bonusSlotData.Length)
            {
                _collectStep = step = _collectStepDefault;
            }
            return step;
        }

        set
        {
            DataPersister.instance._data.genericKeyValueCollection.SafeSet(BONUS_STEP_KEY, value);
            this.BonusStepChanged(true);
        }
    }

    /// <summary>
    /// Negative once the next collect time has passed.
    /// </summary>
    private TimeSpan TimeToNextBonus()
    {
        return this._nextCollectTime - ServerTimeManager.instance.GetServerTimeLocal(false);
    }

    private void BonusOnDisable()
    {
        this._textCollectAmount.gameObject.SetActive(false);
    }

    /// <summary>
    /// In debug the bonus falls due three seconds from now; otherwise it falls due
    /// hourlyCollectTime seconds after the last collect.
    /// </summary>
    private void SetNextCollectTime(bool debug = false)
    {
        if (debug)
        {
            _nextCollectTime = ServerTimeManager.instance.GetServerTimeLocal(false).AddSeconds(3);
        }
        else
        {
            _nextCollectTime = this._lastCollectTime.AddSeconds(TuningDataManager._data.hourlyCollectTime);
        }
    }

    /// <summary>
    /// Works from saved data alone, so it needs no instance.
    /// </summary>
    public static DateTime GetNextCollectTime()
    {
        DateTime time =
            HelperMethods.ConvertFromUnixTimestamp(DataPersister.instance._data.chestCollectStartTime).AddSeconds(
                TuningDataManager._data.hourlyCollectTime);
        return time;
    }

    private bool IsBonusReady()
    {
        return ServerTimeManager.instance.GetServerTimeLocal(false) >= this._nextCollectTime;
    }

    /// <summary>
    /// A slot is filled only when its index is below the current step, so step 2 fills slots 0 and
    /// 1; slots without a fill image are skipped.
    /// </summary>
    private void BonusStepChanged(bool animate)
    {
        for (int i = 0, count = _bonusSlotData.Length; i < count; i++)
        {
            if (_bonusSlotData[i].imgFill == null)
                continue;

            _bonusSlotData[i].imgFill.SetActive(false);
            if (i < _collectStep)
            {
                _bonusSlotData[i].imgFill.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs on Brain's coroutine runner, so the sequence is not tied to this component's active
    /// state.
    /// </summary>
    private void GiveBonus()
    {
        Brain.instance.StartCoroutine(GiveBonusCor());
    }

    private IEnumerator GiveBonusCor()
    {
        // The step is read before advancing, so the slot effect and the chest check use the slot
        // just collected. With 5 slots, step 4 wraps to 0 and grants the chest; each setter call
        // refreshes the fills.
        var currentStep = this._collectStep;
        this._collectStep++;
        if (this._collectStep >= _bonusSlotData.Length)
            this._collectStep = 0;

        // Saving the timestamp means a later Loading pass works out the same next collect time.
        this._lastCollectTime = ServerTimeManager.instance.GetServerTimeLocal(false);
        DataPersister.instance._data.chestCollectStartTime =
            (ObscuredLong)this._lastCollectTime.TotalSeconds();
        this.SetNextCollectTime();
        this.BonusState = State.Waiting;

        ObscuredFloat bonusAmount = TuningDataManager._data.dailyBase;

        // Calculate bonus amount from LFGA and current xp level
        if (TuningDataManager._data._lfga.IsNotEmpty())
        {
            ObscuredInt xpLevel = DataPersister.instance._data.xpLevel;
            // Each _lfga row is an xp level, a tab and an amount. The loop stops at the first row
            // above the player's level, so rows must be in ascending order. With rows 1, 5 and 10
            // at level 7, the row for 5 is used. If the first row is already above the level,
            // index stays 0.
            MatchCollection matches = Regex.Matches(TuningDataManager._data._lfga, @"(\d+)\t(\d.*)");
            int index = 0;
            for (int i = 0; i < matches.Count; i++)
            {
                int reqXpLevel = int.Parse(matches[i].Groups[1].Value);
                if (reqXpLevel > xpLevel)
                    break;
                index = i;
            }

            bonusAmount = float.Parse(matches[index].Groups[2].Value);
        }

        // The VIP multiplier applies whether the amount came from the base value or from the
        // table.
        bonusAmount *= Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._freeGiftMultiplier;

        // The model is credited at once; CoinPileRoutine adds the same amount to
        // CreditBalance.instanceTotalCredits after the coin travel time.
        Brain.instance._credits.AddCredits(bonusAmount, false, CreditBalanceModel.Giver.SlotMachineWin);
        Brain.instance.StartCoroutine(this.CoinPileRoutine(bonusAmount));

        Brain.instance.StartCoroutine(this.GrantCoinsTextCor(bonusAmount));

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect,
            TrackingEventType.hourly_bonus) { coin_source = (ulong)bonusAmount}, true);

        // check for chest grant on last collect
        bool chestsGranted = false;
        List<ChestType> chests = new List<ChestType>();
        // A chest is granted only on the final slot's collect, drawn from the hourly collect drop
        // table.
        if (currentStep == _bonusSlotData.Length - 1)
        {
            chests = _heroCollectTuning.GetRandomChests(1, HOURLY_BONUS_CHEST_DROP_TABLE_NAME);
            _heroCollectPD.AddChest(chests);
            chestsGranted = true;
        }


        if (FCSoundClip.IsValid(_collectSFX))
        {
            AudioPlayer.instance.PlaySoundEffect(_collectSFX);
        }

        if (_bonusSlotData[currentStep].ppFill != null)
        {
            _bonusSlotData[currentStep].ppFill.PlayEffect(true);
        }

        // Waiting the coin travel time, plus half a second when a chest was granted, queues the
        // chest window after the coin animation.
        yield return new WaitForSeconds(this._coinPileTravelTime);

        if (chestsGranted)
        {
            yield return new WaitForSeconds(0.5f);
            UiManager.instance.ShowHeroChestGrantWindow(chests, BusyBehaviour.Queue, true, this._chestTweenTarget.position);
        }
    }

    private IEnumerator CoinPileRoutine(double amount)
    {
        this._coinPile = SpewManager.instance._pile;
        Vector3 target = LobbyTopBar.instance._creditBalance._coinTarget.position;
        target.z = 0;
        this._coinPile.SetTarget(target);

        // The pile's current wind and minimum explosion power are saved into the cache fields
        // before this component's settings replace them.
        this._coinPileMainCache = this._coinPile._windZone.windMain;
        this._coinPile._windZone.windMain = this._coinPileWindForce;
        this._coinPileCoinAmountCache = this._coinPile._explosionPower._min;
        this._coinPile._explosionPower._min = this._coinPileCoinAmount;
        this._coinPile.Explode(0, this._coinTransform.position, "Minigame");

        yield return new WaitForSeconds(this._coinPileTravelTime);

        CreditBalance.instanceTotalCredits.AddCredits(amount, false, false, CreditBalanceModel.Giver.SlotMachineWin);
    }

    private IEnumerator GrantCoinsTextCor(double amount)
    {
        // Start position and scale are captured so the text can be put back for the next collect.
        Vector3 startPos = _textCollectAmount.transform.position;
        Vector3 targetPos = startPos + new Vector3(0, _coinAmountAnimationOffset, 0);
        Vector3 startScale = _textCollectAmount.transform.localScale;
        Vector3 targetScale = Vector3.one * _coinAmountAnimationScaleTarget;

        _textCollectAmount.text = "+ " + amount.ToString("N0");
        _textCollectAmount.gameObject.SetActive(true);

        _textCollectAmount.transform.DOMove(targetPos, _coinAmountAnimationDuration);
        _textCollectAmount.transform.DOScale(targetScale, _coinAmountAnimationDuration);

        // The fade runs alongside the move; with the defaults it starts at 1.55 s and lasts 0.2 s,
        // ending as the text hides at 1.75 s.
        StartCoroutine(GrantCoinsTextFadeCor());

        yield return new WaitForSeconds(_coinAmountAnimationDuration);
        _textCollectAmount.gameObject.SetActive(false);

        _textCollectAmount.transform.position = startPos;
        _textCollectAmount.transform.localScale = startScale;
        // Colour goes back to opaque white because the fade leaves the alpha near zero.
        _textCollectAmount._tmProUGUI.color = Color.white;
    }

    private IEnumerator GrantCoinsTextFadeCor()
    {
        yield return new WaitForSeconds(_coinAmountAnimationFadeDelay);

        var time = 0f;
        var newColor = new Color(1, 1, 1, 1);

        while (time < _coinAmountAnimationFadeDuration)
        {
            // Alpha falls linearly with frame time; the loop exits before writing exactly zero.
            newColor.a = 1 - (time / _coinAmountAnimationFadeDuration);
            _textCollectAmount._tmProUGUI.color = newColor;
            time += Time.deltaTime;
            yield return null;
        }
    }
}
