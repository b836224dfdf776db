/*
 * Presents the bonus trigger: animates the bonus-point symbols the model recorded, then refreshes
 * the bullet clip count. It shows the chosen survivor and opens a survivor selection screen only
 * between reels stopping and the next spin start, when respins are not active. It also plays a
 * delayed respin anticipation per reel. Awake publishes the static instance and fetches the model
 * and other mechanics from the slot machine. It also subscribes to spin start and single-reel
 * respin events, which OnDestroy removes. The flow class drives OnReelsStopped and
 * OnReelsStopBlocking after each spin.
 */
#define CUSTOM_RESPINS_INCLUDED
using System;
using System.Collections;
using System.Collections.Generic;
using static Core;
using ZENLANIX;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SurvivorsBonusTriggerView : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and read by the flow and by the model's debug buttons.
    /// </summary>
    public static SurvivorsBonusTriggerView _instance;

    /// <summary>
    /// Index into the survivor list, set by SetSelection; it keeps its old value when no entry
    /// matches.
    /// </summary>
    public int _playerSurvivorId { get; private set; }
    public SurvivorsBonusTrigger _model { get; private set; }

    [Header("Bonus")]

    [SerializeField] private Transform _bulletReelAnimationPrefab;
    [SerializeField] private float _bulletClipDelay = 1f;
    [SerializeField] private float _bulletReelAnimationStagger = 0.2f;
    public SurvivorsBulletClip _bulletClip;
    [SerializeField] private TextBoxProxy _bulletBoardText;
    [SerializeField] private FCSoundClip _bulletGetSFX;
    [SerializeField] private FCSoundClip _respinAnticipation;

    [Header("Survivors")]
    [SerializeField]
    private UnityEngine.UI.Image _selectedSurvivorImage;
    [SerializeField]
    private TextBoxProxy _selectedSurvivorText;
    [SerializeField]
    private Survivor[] _survivors;

    [SerializeField] private GameEvent _openSurvivorSelectionEvent;

    [Header("Selection")]

    [SerializeField]
    private SurvivorsIntro _selectionPrefab;

    private SlotMachine _sm;
    private ReelSpinManager _rsm;
    private CustomAllSymbolTypeReplace _symbolReplace;
    private CustomRespins _respins;
    /// <summary>
    /// Cleared when a spin starts and set again by OnReelsStopped.
    /// </summary>
    private bool _canOpenSelectionScreen = true;

    [Header("Single Reel Respin Config")]
    public float _respinAnimDelay = 0f;
    public float _middleReelExtraDelay = 0f;
    public float _farReelsExtraDelay = 0f;

    /// <summary>
    /// Needs the slot machine and reel spin manager instances already present, since both are
    /// dereferenced here.
    /// </summary>
    void Awake()
    {
        _instance = this;
        _sm = SlotMachine.instance;
        _rsm = ReelSpinManager.instance;
        _model = _sm._model.GetCustomMechanics<SurvivorsBonusTrigger>();
        _symbolReplace = _sm._model.GetCustomMechanics<CustomAllSymbolTypeReplace>();
        _respins = _sm._model.GetCustomMechanics<CustomRespins>();

        _sm.OnSpinStart += OnSpinStart;
        _rsm.PlaySingleReelRespinAnimation += PlayRespinAnimation;
    }


    void Start()
    {
        // Starts the clip from the persisted points without animation, so a relaunch shows the
        // saved count.
        _bulletClip.SetBulletCount(_model._bonusPoints, animate: false);
    }

    private void OnDestroy()
    {
        _sm.OnSpinStart -= OnSpinStart;
        _rsm.PlaySingleReelRespinAnimation -= PlayRespinAnimation;
    }

    private void OnSpinStart()
    {
        _canOpenSelectionScreen = false;
    }

    public void OnReelsStopped()
    {
        _canOpenSelectionScreen = true;
    }

    /// <summary>
    /// Yielded by the flow, so the flow waits until every symbol has animated and the clip delay
    /// has passed. For example, 3 symbols with a 0.2 s stagger and a 1 s clip delay take about 1.6
    /// s.
    /// </summary>
    public IEnumerator OnReelsStopBlocking()
    {
        if (_model._bonusPointSymbols.Count > 0)
        {
            bool playedBulletGetSFX = false;

            for (int i = 0, n = _model._bonusPointSymbols.Count; i < n; ++i)
            {
                var symbolPos = _model._bonusPointSymbols[i];
                var sym = ReelManagerView.instance.GetVisibleSymbol(symbolPos);
                // The cast expects every recorded position to hold a 2D reel symbol.
                var sym2D = ((ReelSymbol2D)sym);
                var symAnim = sym2D._symbolAnimation;
                symAnim.PlaySpecialAnimation1(sym);

                // The sound plays once per stop, at the first symbol where the clip is valid.
                if (!playedBulletGetSFX)
                {
                    if (FCSoundClip.IsValid(_bulletGetSFX))
                    {
                        playedBulletGetSFX = true;
                        AudioPlayer.instance.PlaySoundEffect(_bulletGetSFX, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
                    }
                }
                yield return new WaitForSeconds(_bulletReelAnimationStagger);
            }

            yield return new WaitForSeconds(_bulletClipDelay);
            // When a trigger has already zeroed the points but the flag is set, the clip shows the
            // full threshold instead. With 0 points and no trigger, the clip is left unchanged.
            if (_model._bonusPoints > 0)
            {
                _bulletClip.SetBulletCount(_model._bonusPoints);
            }
            else if (_model._bonusTriggered)
            {
                _bulletClip.SetBulletCount(_model._bonusPointsForTrigger);
            }
        }

    }

    [System.Serializable]
    public class Survivor
    {
        public SymbolValue _symbolValue;
        public string _name;
        public Sprite _sprite;
    }

    /// <summary>
    /// Takes the first entry whose symbol value matches, updating the index, image and name
    /// together.
    /// </summary>
    public void SetSelection(SymbolValue sv)
    {
        for (int sI = 0, sC = _survivors.Length; sI < sC; sI++)
        {
            Survivor card = _survivors[sI];
            if (card._symbolValue == sv)
            {
                _playerSurvivorId = sI;
                _selectedSurvivorImage.sprite = card._sprite;
                _selectedSurvivorText.text = card._name;
                break;
            }
        }
    }

    public void ShowSelectNewSurvivor()
    {
        // Requests are ignored while reels spin or respins are active, so no coroutine starts
        // then.
        if (_canOpenSelectionScreen && !_respins._active)
        {
            StartCoroutine(ShowSelectNewSurvivorRoutine());
        }
    }

    /// <summary>
    /// Raises the open event, waits 0.2 s, then builds the selection screen under the slot machine.
    /// It then reloads mechanics, resets symbols and paylines, and stops the count-up.
    /// </summary>
    IEnumerator ShowSelectNewSurvivorRoutine()
    {
        if (_openSurvivorSelectionEvent != null)
        {
            _openSurvivorSelectionEvent.Raise();
        }

        yield return new WaitForSeconds(0.2f);

        SurvivorsIntro survivorSelect = GameObject.Instantiate(_selectionPrefab) as SurvivorsIntro;
        survivorSelect.transform.SetParent(SlotMachine.instance.transform);
        _sm._model.ReloadMechanics();

        _sm.ResetSymbolsAndPaylineForSpin();

        _sm.StopCountUp();
    }

    void PlayRespinAnimation(int reelId, float timeRemaining)
    {
        Vector3 reelPos = Vector3.zero;
        float delay = 0f;

        // Reels 3 and 4 share the far delay, reel 2 uses the middle delay, and reels 0 and 1 add
        // nothing. For example, a base of 0.5 and a far delay of 0.3 fire reel 4 after 0.8 s.
        if (reelId == 4 || reelId == 3)
        {
            reelPos = ReelManagerView.instance.GetReelPosition(3);
            delay = _farReelsExtraDelay;
        }
        else if (reelId == 2)
        {
            Vector3 reelLeft = ReelManagerView.instance.GetReelPosition(1);
            Vector3 reelRight = ReelManagerView.instance.GetReelPosition(2);
            reelPos = new Vector3((reelLeft.x + reelRight.x) / 2f, reelRight.y, reelRight.z);
            delay = _middleReelExtraDelay;
        }
        else if (reelId == 0 || reelId == 1)
        {
            Vector3 reelRight = ReelManagerView.instance.GetReelPosition(0);
            reelPos = new Vector3((ReelManagerView.instance.GetReelPosition(1).x + reelRight.x) / 2f, reelRight.y, reelRight.z);
        }

        HelperMethods.CallAfterDelay(() =>
        {
            if (FCSoundClip.IsValid(_respinAnticipation))
            {
                AudioPlayer.instance.PlaySoundEffect(_respinAnticipation, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
            }
            // Both the sound and the animator trigger run after the combined delay, not at call
            // time.
            _sm._reelHolderAnimator.SetTrigger("Respin");
        }, (_respinAnimDelay + delay));
    }
}
