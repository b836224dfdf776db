/*
 * Drives the coin particle effects. A single instance registers itself with SpewManager, and its
 * emit calls (Explode, EmitTop, EmitAt) spray coins and mark a spew as active. While a spew is
 * active, Update keeps the wind zone object on as long as the explosion or top emitter has live
 * particles. Once both are dead, it turns the zone off and, if an explosion asked for it, restores
 * the settings saved by CacheSettings. ToggleWindZone gates every emit call, and each of them
 * returns early while the zone is switched off.
 */
using UnityEngine;

public class CoinPileController : MonoBehaviour
{  
    public ParticleSystem _explosionEmitter;
    public Transform _defaultExplosionPos;
    public ParticleSystem _topEmitter;
    public Transform _target;
    public ParticleSystem _emitPrefab;
    public FCSoundClip _burstSound;
    public FCSoundClip _rainSound;
    public FCSoundClip _burstSound2;
    public FCSoundClip _rainSound2;
    public WindZone _windZone;
    public GameObject _windZoneGo;
    private Transform _explosionEmitterT;

    [Header("Explosion settings")]
    public Range _explosionPower;
    public Renderer[] _explosionRenderers;
    private Range _explosionPowerCache;

    [Header("Top emitter settings")]
    public Range _topEmitterPower;
    /// <summary>
    /// Countdown in seconds, set by EmitTop; Update stops the top emitter once this drops below
    /// zero.
    /// </summary>
    private float _topEmissionTime;
    public float _delayTime = 0.6f;
    public bool _useCustomPosition;

    private bool _initialized;
    private bool _windZoneStatus;

    /// <summary>
    /// Set by a self-resetting Explode and cleared by ResetSettings after all explosion and
    /// top-emitter particles have died.
    /// </summary>
    private bool _selfReset;

    private float _windCache;

    [System.Serializable]
    public class Range
    {
        public int _min;
        public int _max;
    }

    /// <summary>
    /// Holds the last instance whose Awake ran; OnSlotMachineUnload reaches the controller through
    /// it.
    /// </summary>
    public static CoinPileController instance;

    public bool _hasActiveSpew
    {
        get;
        private set;
    }

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        _windZoneStatus = true;
        _hasActiveSpew = true;
        _explosionEmitterT = _explosionEmitter.transform;
    }

    void Update()
    {
        // SpewManager may not exist yet when this object starts, so registration is retried each
        // frame and done only once.
        if (!_initialized && SpewManager.instance != null)
        {
            SpewManager.instance._pile = this;
            _initialized = true;
            _windZoneGo = _windZone.gameObject;
        }

        if (_topEmissionTime > 0f)
        {
            _topEmissionTime -= Time.deltaTime;
            
            if (_topEmissionTime < 0f)
            {
                _topEmitter.enableEmission = false;
                _topEmitter.Stop();
            }
        }

        // _hasActiveSpew is false between spews, so on idle frames the alive checks are skipped.
        if (_windZoneStatus && _hasActiveSpew)
        {
            if (_explosionEmitter.IsAlive(true) || _topEmitter.IsAlive(true))
            {
                if (!_windZoneGo.activeSelf)
                {
                    _windZoneGo.SetActive(true);
                }
            }
            else
            {
                _hasActiveSpew = false;

                if (_windZoneGo.activeSelf)
                {
                    _windZoneGo.SetActive(false);
                }

                // Writes back the wind and power values stored by CacheSettings when the
                // self-resetting explosion began.
                if (_selfReset)
                {
                    ResetSettings();
                }
            }
        }
    }

    public static void OnSlotMachineUnload()
    {
        if (instance != null)
        {
            if (instance._explosionEmitter != null && instance._explosionEmitter.IsAlive())
            {
                instance._explosionEmitter.Clear();
            }

            if (instance._topEmitter != null && instance._topEmitter.IsAlive())
            {
                instance._topEmitter.Clear();
            }
        }
    }

    /// <summary>
    /// The coin count is linear in power clamped to 0..1: with min 10, max 50 and power 0.5, Lerp
    /// gives 30 coins, and power 2 clamps to 1 for 50 coins.
    /// </summary>
    public void Explode(float power, Vector3 position, string layer = "Default", int sortingOrder = int.MaxValue, bool selfReset = false)
    {
        if (selfReset)
        {
            CacheSettings();
            _selfReset = true;
        }

        if (!_windZoneStatus)
        {
            FC.Debug.Log("CoinPileController.Explode: Windzone is off!");
            return;
        }

        if (!GameSettings.instance._soundSettings._noCoinExplosionSounds)
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinBurstSound);
        }

        // Set position.
        _explosionEmitterT.position = position;

        // Emit coins.
        int amount = (int)Mathf.Lerp((float)_explosionPower._min, (float)_explosionPower._max, Mathf.Clamp01(power));

        // Set custom sorting layer.
        for (int i = 0, c = _explosionRenderers.Length; i < c; i++)
        {
            _explosionRenderers[i].sortingLayerName = layer;
            
            // int.MaxValue, the default, keeps each renderer's current sorting order; the layer
            // name is set on every call.
            if (sortingOrder != int.MaxValue)
            {
                _explosionRenderers[i].sortingOrder = sortingOrder;
            }
        }

        _explosionEmitter.Emit(amount);
        _hasActiveSpew = true;
    }

    public void Explode(float power, string layer = "Default")
    {
        if (!_windZoneStatus)
        {
            FC.Debug.Log("CoinPileController.Explode: Windzone is off!");
            return;
        }

        // Falls back to a fixed world position when no default transform is assigned.
        Vector3 pos = _defaultExplosionPos != null ? _defaultExplosionPos.position : new Vector3(512.0f, 386.0f, 0.0f);
        Explode(power, pos);
    }

    public void EmitTop(float power, float duration = 0.1f)
    {
        if (!_windZoneStatus)
        {
            FC.Debug.Log("CoinPileController.Explode: Windzone is off!");
            return;
        }

        if (!GameSettings.instance._soundSettings._noCoinExplosionSounds)
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinRainSound);
        }
        _topEmitter.enableEmission = true;
        // The int overload of Random.Range excludes the max, so a 5..10 range emits 5 to 9 coins.
        _topEmitter.Emit(UnityEngine.Random.Range(_topEmitterPower._min, _topEmitterPower._max));
        _topEmissionTime = Mathf.Clamp(duration, 0.0f, duration);
        _hasActiveSpew = true;
    }

    public void EmitAt(Vector3 position, int count)
    {
        if (!_windZoneStatus)
        {
            FC.Debug.Log("CoinPileController.Explode: Windzone is off!");
            return;
        }

        // Each call spawns a separate copy of the prefab under this transform, so calls share no
        // particles, and Update's alive checks never look at these copies.
        ParticleSystem ps = (ParticleSystem)Instantiate(_emitPrefab, position, Quaternion.identity);
        ps.gameObject.SetActive(true);
        ps.transform.parent = transform;

        ps.Emit(count);
        ps.gameObject.AddComponent<CFX_AutoDestructShuriken>();
        _hasActiveSpew = true;
    }

    public void SetTarget(Vector3 position)
    {
        if (_target != null)
        {
            _target.position = position;
        }
    }

    /// <summary>
    /// Maps the win-to-bet ratio to a power in steps. Win 40 on bet 10 gives 4, which returns 0.4.
    /// Win 120 on bet 10 gives 12, which returns 0.8. A ratio of 15 or more returns 1.0. A zero bet
    /// returns 0.1 before any division.
    /// </summary>
    public static float WinToPower(double winAmount, double betAmount)
    {
        if (betAmount == 0.0)
        {
            return 0.1f;
        }

        float mult = (float)(winAmount / betAmount);

        if (mult > 0 && mult < 3)
        {
            return 0.1f;
        }
        else if (mult >= 3 && mult < 5)
        {
           return 0.4f;
        }
        else if (mult >= 5 && mult < 10)
        {
            return 0.5f;
        }
        else if (mult >= 10 && mult < 15)
        {
            return 0.8f;
        }
        else
        {
            return 1.0f;
        }
    }

    /// <summary>
    /// Setting _hasActiveSpew lets the next Update switch the zone back off when no particles are
    /// alive after it is re-enabled.
    /// </summary>
    public void ToggleWindZone(bool status)
    {
        _windZoneStatus = status;
        _windZoneGo.SetActive(status);
        _hasActiveSpew = true;

        FC.Debug.Log("CoinPileController.ToggleWindZone: Windzone status: " + status);
    }

    /// <summary>
    /// Must run before the wind or explosion power is changed for a special burst, because
    /// ResetSettings writes these fields back.
    /// </summary>
    public void CacheSettings()
    {
        _windCache = _windZone.windMain;
        _explosionPowerCache = _explosionPower;
    }

    private void ResetSettings()
    {
        _selfReset = false;

        _windZone.windMain = _windCache;
        _explosionPower = _explosionPowerCache;
    }
}
