using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Flies coins, stars and tournament points from where they are won to the balance that receives
/// them. A coin loop or a fake spew also hands the amount to the receiving balance, which counts
/// up over the spew's time. While anything flies, Shown is true.
/// StartDisabling lets the flights in progress end but starts no new ones until the next
/// DisableGameObject, which clears everything.
/// </summary>
public class SpewManager : MonoBehaviour
{
    public static SpewManager instance;

    public Transform _coinPrefab;
    public Transform _starPrefab;
    public Transform _pointPrefab;
    public GameObject _jackpotEffect;

    public float _coinHitVolume = 0.5f;
    public float _coinsPerSecond = 12f;
    public float _flightTime = 0.6f;
    public float _jackpotTime = 2f;

    public CoinPileController _pile;

    public bool _coinsLoopRunning { get; private set; }

    readonly List<Transform> _flying = new List<Transform>();
    readonly List<Coroutine> _loops = new List<Coroutine>();
    AudioSource _coinLoopSource;
    bool _disabling;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// True while coins, stars or points are flying.
    /// </summary>
    public bool Shown()
    {
        return _flying.Count > 0 || _coinsLoopRunning;
    }

    #region Coins

    /// <summary>
    /// Coins fly from origin (plus the offset) to target (the balance's coin target when zero),
    /// the last one landing by delay seconds, while the balance counts win up over delay seconds
    /// (a win of 0 is only the flight, for amounts the caller has already added); once the
    /// count-up ends the machine takes its next spin if its own rules want one (auto-spin, free
    /// spins, a tap on spin meanwhile). With playSound the coin loop sound plays meanwhile.
    /// </summary>
    public void SpewCoinsLoop(float delay, Transform origin, Vector3 originOffsetSourceTransform, CreditBalance currentCreditsObject, Vector3 target, double win = 0, bool usingPowerUpCoins = false, bool fromSpecialOffer = false, string popParameter = "", bool playSound = true)
    {
        if (currentCreditsObject != null && win != 0)
        {
            currentCreditsObject.AddCredits(win, false, false, CreditBalanceModel.Giver.SlotMachineWin, popParameter ?? string.Empty, 0, delay, false, true);
        }
        if (_disabling)
        {
            return;
        }
        if (playSound)
        {
            LoopCoinAudio(delay);
        }
        Vector3 from = (origin != null ? origin.position : transform.position) + originOffsetSourceTransform;
        Vector3 to = GetTarget(target, currentCreditsObject);
        _loops.Add(StartCoroutine(CoinLoopCor(delay, from, to)));
    }

    /// <summary>
    /// Coins fly for time seconds while target counts amount up (a caller adds it to the bank);
    /// cb runs when the last one lands.
    /// </summary>
    public void SpewFakeCoins(double amount, float time, Transform origin, Vector3 offset, CreditBalance target, float volume = 1f, bool playSound = true, Action cb = null, CoinSpewType type = CoinSpewType.Normal)
    {
        if (target != null && amount > 0)
        {
            target.AddCredits(amount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, time);
        }
        if (_disabling)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }
        if (playSound && AudioPlayer.instance != null && AudioPlayer.instance._globalAudio != null)
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinBurstSound, 0f, volume);
        }
        Vector3 from = (origin != null ? origin.position : transform.position) + offset;
        Vector3 to = GetTarget(Vector3.zero, target);
        int count = Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(time, 0.1f) * _coinsPerSecond), 1, 30);
        StartCoroutine(BurstCor(_coinPrefab, count, time, from, to, null, cb));
    }

    IEnumerator CoinLoopCor(float time, Vector3 from, Vector3 to)
    {
        _coinsLoopRunning = true;
        float interval = 1f / Mathf.Max(1f, _coinsPerSecond);
        float end = Time.time + time - _flightTime;
        do
        {
            Fly(_coinPrefab, from, to, _flightTime, null);
            yield return new WaitForSeconds(interval);
        }
        while (Time.time < end);
        _coinsLoopRunning = false;
    }

    /// <summary>
    /// Stops the coin loops at once (their amounts were already handed to the balances).
    /// </summary>
    public void StopCoinsLoop()
    {
        for (int i = 0; i < _loops.Count; i++)
        {
            if (_loops[i] != null)
            {
                StopCoroutine(_loops[i]);
            }
        }
        _loops.Clear();
        _coinsLoopRunning = false;
        StopCoinLoopAudio();
    }

    /// <summary>
    /// The coin loop sound for time seconds.
    /// </summary>
    public void LoopCoinAudio(float time)
    {
        if (AudioPlayer.instance == null || AudioPlayer.instance._globalAudio == null || time <= 0f)
        {
            return;
        }
        StopCoinLoopAudio();
        AudioPlayer.instance.PlaySoundEffectForTime(AudioPlayer.instance._globalAudio._coinAccentLoop, time, src => _coinLoopSource = src, src => _coinLoopSource = null);
    }

    public void StopCoinLoopAudio()
    {
        if (_coinLoopSource != null && AudioPlayer.instance != null)
        {
            AudioPlayer.instance.FadeAudioSource(_coinLoopSource, 0.1f);
        }
        _coinLoopSource = null;
    }

    #endregion

    #region Stars and points

    /// <summary>
    /// Stars fly from origin to destination: onFirstHit when the first lands, onLastHit when the
    /// last does. starAmount scales how many fly. When flowControl is switched off the flight
    /// ends at once and both callbacks run.
    /// </summary>
    public void SpewFakeStars(float starAmount, Transform origin, Transform destination, Action onFirstHit, Action onLastHit, FlowControl flowControl, bool fromBonusXpMessage, double xp, bool noCurve, float minUp, float maxUp, bool freeSpin, float zOffsetStart, float zOffsetEnd, float speedMod = 1f)
    {
        Vector3 from = origin != null ? origin.position : transform.position;
        from.z += zOffsetStart;
        Vector3 to = destination != null ? destination.position : transform.position;
        to.z += zOffsetEnd;
        int count = Mathf.Clamp(Mathf.RoundToInt(starAmount * 10f), 1, 20);
        float time = _flightTime / Mathf.Max(0.1f, speedMod);
        float up = noCurve ? 0f : UnityEngine.Random.Range(minUp, maxUp);
        StartCoroutine(StarsCor(count, time, from, to, up, onFirstHit, onLastHit, flowControl));
    }

    IEnumerator StarsCor(int count, float time, Vector3 from, Vector3 to, float up, Action onFirstHit, Action onLastHit, FlowControl flowControl)
    {
        bool firstHit = false;
        List<Transform> stars = new List<Transform>();
        for (int i = 0; i < count; i++)
        {
            Transform star = Fly(_starPrefab, from, to, time, null, up);
            if (star != null)
            {
                stars.Add(star);
            }
            float wait = time / count;
            float waited = 0f;
            while (waited < wait && (flowControl == null || flowControl._enabled))
            {
                yield return null;
                waited += Time.deltaTime;
            }
            if (flowControl != null && !flowControl._enabled)
            {
                break;
            }
            if (!firstHit && (i + 1) * wait >= time)
            {
                firstHit = true;
                if (onFirstHit != null) { onFirstHit(); }
            }
        }

        float remaining = time;
        while (remaining > 0f && (flowControl == null || flowControl._enabled))
        {
            yield return null;
            remaining -= Time.deltaTime;
        }
        for (int i = 0; i < stars.Count; i++)
        {
            Land(stars[i]);
        }
        if (!firstHit && onFirstHit != null)
        {
            onFirstHit();
        }
        if (onLastHit != null)
        {
            onLastHit();
        }
    }

    /// <summary>
    /// Tournament points fly from origin to target (the balance's coin target when none is
    /// given); when they land the balance receives them (shown with prefix) and cb runs.
    /// </summary>
    public void SpewTournamentPoints(double points, float time, Transform origin, Transform target = null, Action cb = null, CreditBalance creditBalance = null, float delay = 0f, bool tablet = false, string prefix = "")
    {
        Vector3 from = origin != null ? origin.position : transform.position;
        Vector3 to = target != null ? target.position : GetTarget(Vector3.zero, creditBalance);
        StartCoroutine(PointsCor(points, time, from, to, cb, creditBalance, delay, prefix));
    }

    IEnumerator PointsCor(double points, float time, Vector3 from, Vector3 to, Action cb, CreditBalance creditBalance, float delay, string prefix)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        int count = Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(time, 0.1f) * _coinsPerSecond), 1, 20);
        bool landed = false;
        yield return StartCoroutine(BurstCor(_pointPrefab, count, time, from, to, null, () => landed = true));
        if (landed && creditBalance != null && points > 0)
        {
            creditBalance.AddCredits(points, false, false, CreditBalanceModel.Giver.SlotMachineWin, prefix ?? string.Empty);
        }
        if (cb != null)
        {
            cb();
        }
    }

    #endregion

    #region Jackpot

    /// <summary>
    /// The level-up jackpot: started runs at once, then the jackpot effect shows for its time,
    /// after which the level goes up (incrementLevel) and congratsShown runs.
    /// </summary>
    public void ActivateJackpotMode(Action incrementLevel, Action started, Action congratsShown)
    {
        StartCoroutine(JackpotCor(incrementLevel, started, congratsShown));
    }

    IEnumerator JackpotCor(Action incrementLevel, Action started, Action congratsShown)
    {
        if (started != null)
        {
            started();
        }
        if (_jackpotEffect != null)
        {
            _jackpotEffect.SetActive(true);
        }
        yield return new WaitForSeconds(_jackpotTime);
        if (_jackpotEffect != null)
        {
            _jackpotEffect.SetActive(false);
        }
        if (incrementLevel != null)
        {
            incrementLevel();
        }
        if (congratsShown != null)
        {
            congratsShown();
        }
    }

    #endregion

    #region Shutting down

    /// <summary>
    /// Starts no new flights; those in progress end normally.
    /// </summary>
    public void StartDisabling()
    {
        _disabling = true;
    }

    /// <summary>
    /// Removes everything still flying and accepts new spews again.
    /// </summary>
    public void DisableGameObject()
    {
        StopCoinsLoop();
        for (int i = _flying.Count - 1; i >= 0; i--)
        {
            Land(_flying[i]);
        }
        _flying.Clear();
        _disabling = false;
    }

    #endregion

    #region Flights

    IEnumerator BurstCor(Transform prefab, int count, float time, Vector3 from, Vector3 to, Action onEachHit, Action onDone)
    {
        float interval = count > 1 ? Mathf.Max(0f, time - _flightTime) / (count - 1) : 0f;
        for (int i = 0; i < count; i++)
        {
            Fly(prefab, from, to, Mathf.Min(_flightTime, Mathf.Max(0.05f, time)), onEachHit);
            if (interval > 0f && i < count - 1)
            {
                yield return new WaitForSeconds(interval);
            }
        }
        yield return new WaitForSeconds(Mathf.Min(_flightTime, Mathf.Max(0.05f, time)));
        if (onDone != null)
        {
            onDone();
        }
    }

    Vector3 GetTarget(Vector3 target, CreditBalance creditBalance)
    {
        if (target != Vector3.zero)
        {
            return target;
        }
        if (creditBalance != null && creditBalance._coinTarget != null)
        {
            return creditBalance._coinTarget.position;
        }
        return transform.position;
    }

    Transform Fly(Transform prefab, Vector3 from, Vector3 to, float time, Action onHit, float up = 0f)
    {
        if (prefab == null)
        {
            return null;
        }
        Transform t = Instantiate(prefab, transform, false);
        t.position = from;
        t.gameObject.SetActive(true);
        _flying.Add(t);
        Vector3 control = (from + to) * 0.5f + Vector3.up * up;
        DOTween.To(() => 0f, x =>
        {
            if (t != null)
            {
                float u = 1f - x;
                t.position = from * (u * u) + control * (2f * u * x) + to * (x * x);
            }
        }, 1f, time).SetTarget(t).OnComplete(() =>
        {
            Land(t);
            if (onHit != null)
            {
                onHit();
            }
        });
        return t;
    }

    void Land(Transform t)
    {
        _flying.Remove(t);
        if (t != null)
        {
            DOTween.Kill(t);
            Destroy(t.gameObject);
        }
    }

    #endregion
}
