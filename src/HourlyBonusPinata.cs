using DG.Tweening;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using static DG.Tweening.DOTween;
using Random = UnityEngine.Random;

/// <summary>
/// Pinata that breaks after a set number of taps. Earlier taps pay nothing; the breaking tap pays
/// all remaining coins.
/// </summary>
public class HourlyBonusPinata : MonoBehaviour
{
    private const int TAPS_NEEDED = 3; // base taps to break the pinata

    public SkeletonAnimation _pinata;
    public Transform[] _tapEffects;
    public Transform[] _explosionEffects;
    public string[] _tapAnims;
    public string _breakAnim;
    public string _breakAnimEpic;

    public Transform _t;

    [NonSerialized]
    public Action<double, bool, List<KeyValuePair<int, int>>> _onTap;

    public bool Epic { get; private set; }
    public bool Clickable { get; set; }
    public bool Hidden { get; private set; }

    public double CoinsPerTap => _data.CoinsPerTap;

    private HourlyBonusPinataWindow _window;
    private PinataData _data;

    private int _tapsToBreak;
    private float _timeToBreak;
    private float _breakTime;
    private float _maxBreakTimeReduction;

    private int _tapsTotal;

    // reduce the time the pinata watns before breaking for every tap
    // after we've already reached the normal number of taps we need
    private int _tapsOverNeeded;

    private int _timeReductionsApplied;
    private float _timeReductionApplied;

    private bool _broken;

    // how many more coins are left to collect
    private double _coinsLeft;

    // total coins in the pinata, could be just the montage's normal value or the
    // combined montages for epic pinatas
    private double _coinTotal;

    private void Awake()
    {
        _t = transform;
    }

    public void Init(PinataData data, HourlyBonusPinataWindow window, bool epic, bool clickable)
    {
        _window = window;
        _data = data;

        Clickable = clickable;
        Epic = epic;
    }

    public void InitStatic()
    {
        // some pinatas don't need to be clickable
        // for example in the tiered bonus screen
        Clickable = false;
    }

    /// <summary>
    /// Must run after Init, since it reads _window and _data. Epic must already be set to choose
    /// the coin value.
    /// </summary>
    public void Reset()
    {
        _timeToBreak = _window.GetPinataBreakTime();

        // _timeReductionMax is a fraction of the break time; 10s with 0.3 allows at most 3s of
        // reduction.
        _maxBreakTimeReduction = _timeToBreak * _window._timeReductionMax;

        _tapsToBreak = TAPS_NEEDED;

        _breakTime = Time.time + _timeToBreak;

        _tapsTotal = 0;
        _tapsOverNeeded = 0;
        _timeReductionApplied = 0;
        _timeReductionsApplied = 0;

        _coinTotal = Epic ? _data.EpicCoinValue : _data.NormalCoinValue;
        _coinsLeft = _coinTotal;
    }

    public void OnTap()
    {
        // Taps are ignored once broken, so the break payout is sent only once.
        if (!Clickable || _broken) return;
        
        int anim = Random.Range(0, _tapAnims.Length);


        _tapsTotal++;
        // The window keeps a running tap count across pinatas.
        _window._totalTaps++;

        // we'll consider broken once we've tapped the target number of taps
        if (_tapsTotal >= _tapsToBreak)
        {
            _broken = true;
        }

        double d = 0;
        Transform[] effects = null;
        if (_broken)
        {
            // all out coins are collected at once
            d = _coinsLeft;

            // play break animations
            _pinata.state.SetAnimation(0, Epic ? _breakAnimEpic : _breakAnim, false);

            effects = _explosionEffects;
        }
        else
        {
            // play tap animations
            _pinata.state.SetAnimation(0, _tapAnims[anim], false);

            effects = _tapEffects;
        }

        // spawn effects
        if (effects != null && effects.Length > 0)
        {
            Transform fx = effects[Random.Range(0, effects.Length)];
            // The effect lands at the pointer, converted through the UI camera, with z forced to
            // 0.
            Vector3 pos = CameraLocator.instance._ui.ScreenToWorldPoint(Input.mousePosition);
            Transform t = fx.InstantiateAsChild(_t, true);
            t.position = new Vector3(pos.x, pos.y, 0f);
        }

        // notify window of tap results
        _onTap?.Invoke(d, _broken, GetVfxConfig(_broken));
    }

    private List<KeyValuePair<int, int>> GetVfxConfig(bool broken)
    {
        return broken ? _data.GetBreakEffects(Epic) : _data.TapEffects;
    }

    /// <summary>
    /// Plays a tap animation and lowers _coinTotal by coinAmount. Tap counts and the broken state
    /// are not touched.
    /// </summary>
    public void ToolHitPinata(double coinAmount)
    {
        int anim = Random.Range(0, _tapAnims.Length);
        _pinata.state.SetAnimation(0, _tapAnims[anim], false);

        _coinTotal -= coinAmount;
    }

    /// <summary>
    /// An immediate hide jumps to the y position and ignores destroy. An animated hide takes 0.5s
    /// and destroys only when it ends. Hidden is set at once either way.
    /// </summary>
    public void HidePinata(float position, bool immediately = false, bool destroy = false)
    {
        if (immediately)
        {
            // hide pinata, but keep structure
            _t.localPosition = new Vector3(_t.localPosition.x, position);
        }
        else
        {
            _t.DOLocalMoveY(position, 0.5f).OnComplete(() =>
            {
                if (destroy)
                {
                    Destroy(gameObject);
                }
            });
        }

        Hidden = true;
    }

    /// <summary>
    /// Hidden clears at the start of the 0.5s move back to y 0, not when it ends.
    /// </summary>
    public void ShowPinata()
    {
        _t.DOLocalMoveY(0, 0.5f);

        Hidden = false;
    }
}
