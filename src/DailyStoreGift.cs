/*
 * Offers a store coin gift once per server-local calendar day, sized by the player's level and
 * locked while that size is zero or less. The last claim time is kept in the persisted date store.
 * The root shown (collect, come back tomorrow, or locked) is worked out in Start and again after
 * each tap.
 */
using System;
using System.Collections;
using UnityEngine;

public class DailyStoreGift : MonoBehaviour {

    const string DATESTORE_KEY = "dailyStoreGift";
    
    public GameObject _collectRoot;
    public GameObject _collectTomorrowRoot;
    public GameObject _lockedRoot;

    public TextBoxProxy _coinGiftAmout;
    public TextBoxProxy _lockText;

    /// <summary>
    /// Setting MinValue makes the next check treat the gift as never claimed.
    /// </summary>
    public static void DebugResetTime()
    {
        _lastCollectTime = DateTime.MinValue;
    }

    /// <summary>
    /// Reads and writes the saved date store under DATESTORE_KEY; a missing entry reads as
    /// DateTime.MinValue, so a player who never claimed can collect.
    /// </summary>
    static DateTime _lastCollectTime
    {
        get
        {
            var dateLookup = DataPersister.instance._data._dateStore;
            if (dateLookup.ContainsKey(DATESTORE_KEY))
            {
                return dateLookup[DATESTORE_KEY];
            }
            return DateTime.MinValue;
        }
        set
        {
            var dateLookup = DataPersister.instance._data._dateStore;
            dateLookup[DATESTORE_KEY] = value;
        }
    }

    public void Start()
    {
        _coinGiftAmout.text = LevelTuningManager.GetStoreGiftAmountForLevel().ToString("N0");
        UpdateState();
    }

    private void UpdateState()
    {
        bool locked = LevelTuningManager.GetStoreGiftAmountForLevel() <= 0;
        if (locked)
        {
            _collectRoot.SetActive(false);
            _collectTomorrowRoot.SetActive(false);
            _lockedRoot.SetActive(true);

            _lockText.text = "Level " + LevelTuningManager.GetStoreGiftUnlockLevel();

        }
        else
        {
            _lockedRoot.SetActive(false);
            DateTime time = ServerTimeManager.instance.GetServerTimeLocal();
            // Only dates are compared: a claim at 23:50 allows the next one at 00:10 the following
            // day.
            bool collect = _lastCollectTime.Date < time.Date;
            _collectRoot.SetActive(collect);
            _collectTomorrowRoot.SetActive(!collect);
        }
    }

    public void CollectOnClick()
    {
        DateTime time = ServerTimeManager.instance.GetServerTimeLocal();
        // Rechecked on tap, so a collect root left showing cannot grant twice on the same day.
        if (_lastCollectTime.Date < time.Date)
        {
            _lastCollectTime = time;
            double amount = LevelTuningManager.GetStoreGiftAmountForLevel();
            Brain.instance._credits.AddCredits(amount, false, CreditBalanceModel.Giver.SlotMachineWin);
            // The coroutine runs on Brain, so it is tied to Brain's lifetime rather than to this
            // gift object.
            Brain.instance.StartCoroutine(CoinPileCor(amount));
            FC.Debug.Log("DailyStoreGift.CollectOnClick collecting " + amount);
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.coin_store){sub1 = TrackingEventSub1.coin_store_gift, coin_source = (ulong)amount});
        }
        UpdateState();
    }

    private IEnumerator CoinPileCor(double amount)
    {
        CoinPileController coinPile = SpewManager.instance._pile;
        Vector3 target =  LobbyTopBar.instance._creditBalance._coinTarget.position;
        target.z = 0;
        coinPile.SetTarget(target);
        coinPile._windZone.windMain = -300f;
        coinPile._explosionPower._min = 50;
        coinPile.Explode(0f, transform.position, "Popup");
        if (FCSoundClip.IsValid(AudioPlayer.instance._globalAudio._coinBurstSound))
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinBurstSound);
        }
        // The total-credits balance gets its own AddCredits 0.8 seconds after the pile burst
        // starts.
        yield return new WaitForSeconds(0.8f);
        CreditBalance.instanceTotalCredits.AddCredits(amount, false, false, CreditBalanceModel.Giver.SlotMachineWin);
    }
}
