/*
 * Shows one of three dialogue variants in the big-win flow: congratulations, free spins start, or
 * free spins retrigger. In picks the variant from the message source, switches on the matching
 * container and animator bool, then fires the play trigger. Out fires the close trigger, and
 * OnSkip forwards a skip only after Out has run. Reset clears every container, bool and trigger
 * and restores the cached auto-close settings. It runs in Awake and again at the start of every
 * In, so state from one showing does not carry into the next.
 */
using static BigWinText;
using System.Collections;
using UnityEngine;

public class CustomDialogues : BigWinAnimator
{
    /// <summary>
    /// These two fields replace _autoClose and _autoCloseDelay only while a retrigger dialogue is
    /// showing, and Reset puts the cached values back.
    /// </summary>
    [SerializeField] private bool _autoCloseOnRetrigger;
    [SerializeField] private float _retriggerCloseDelay;
    [SerializeField] private Animator _animator;
    [SerializeField] private TextBoxProxy _creditText;
    [SerializeField] private bool _useCustomSpinAmounts;
    [SerializeField] private TextBoxProxy[] _spinAmountText;

    [Header("Dialogues Containers")]
    [SerializeField] private GameObject _congratulationsContainer;
    [SerializeField] private GameObject _freespinsContainer;
    [SerializeField] private GameObject _retriggerContainer;
    /// <summary>
    /// Copies of _autoClose and _autoCloseDelay, taken once in Awake before any retrigger can
    /// overwrite them.
    /// </summary>
    private bool _autoCloseCache;
    private float _autoCloseTimeCache;
    /// <summary>
    /// Set by Out and cleared by Reset; it gates OnSkip, so a skip that arrives before the close
    /// has begun is ignored.
    /// </summary>
    private bool _closeStarted;

    readonly int ANIM_HASH_PLAY = Animator.StringToHash("play");
    readonly int ANIM_HASH_CLOSE = Animator.StringToHash("close");
    readonly int ANIM_HASH_SKIP = Animator.StringToHash("skip");
    readonly int ANIM_HASH_CONGRATULATIONS = Animator.StringToHash("congratulations");
    readonly int ANIM_HASH_FREESPINS = Animator.StringToHash("freespins");
    readonly int ANIM_HASH_RETRIGGER = Animator.StringToHash("retrigger");

    void Awake()
    {
        transform.position = new Vector3(0, 0, -700);
        // Caching must happen before Reset, because Reset copies these caches back into the live
        // settings.
        _autoCloseCache = _autoClose;
        _autoCloseTimeCache = _autoCloseDelay;
        Reset();
    }

    public override IEnumerator In(CustomBigWin.Message msg, Transform bigWinT)
    {
        yield return null;
        Reset();
        if(msg._source == CustomBigWin.Message.Source.FreeSpinsStart)
        {
            // A retrigger swaps in the retrigger auto-close settings for this showing only, and
            // the next Reset undoes them.
            bool isRetrigger = SlotMachine.instance.WonMoreFreeSpins();
            if (isRetrigger)
            {
                _animator.SetBool(ANIM_HASH_RETRIGGER, true);
                _retriggerContainer.SetActive(true);
                _autoClose = _autoCloseOnRetrigger;
                _autoCloseDelay = _retriggerCloseDelay;
            }
            else
            {
                _animator.SetBool(ANIM_HASH_FREESPINS, true);
                _freespinsContainer.SetActive(true);
            }

            if (_useCustomSpinAmounts && !_spinAmountText.IsNullOrEmpty())
            {
                for (int i = 0; i < _spinAmountText.Length; i++)
                {
                    // Prefers the free spins from the last spin summary and falls back to the
                    // model count when that is zero. For example, a summary of 0 with a model
                    // count of 10 writes "10" into every spin amount text.
                    if (SlotMachine.instance._lastSpinResultSummary._freeSpins != 0)
                    {
                        _spinAmountText[i].text = SlotMachine.instance._lastSpinResultSummary._freeSpins.ToString();
                    }
                    else
                    {
                        _spinAmountText[i].text = SlotMachine.instance._model._numFreeSpins.ToString();
                    }
                }
            }            
        }
        else
        {
            _animator.SetBool(ANIM_HASH_CONGRATULATIONS, true);
            _congratulationsContainer.SetActive(true);
            // Index 0 is the only big-win sound requested, and it plays only if
            // FCSoundClip.IsValid accepts it.
            var bigwinSound = SlotMachine.instance._model._themeConfig.GetBigWinSoundClip(0);
            if (FCSoundClip.IsValid(bigwinSound))
            {
                AudioPlayer.instance.PlaySoundEffect(bigwinSound, importance: AudioPlayer.SoundGroup.Important);
            }
        }
        // Fired last, so the animator already sees the variant bool when the play transition
        // starts.
        _animator.SetTrigger(ANIM_HASH_PLAY);
    }

    public override IEnumerator Idle(CustomBigWin.Message msg, Transform bigWinT, bool clicked)
    {
        yield return null;
    }

    public override IEnumerator Out(CustomBigWin.Message msg, Transform bigWinT, float animTime)
    {
        yield return null;
        _closeStarted = true;
        _animator.SetTrigger(ANIM_HASH_CLOSE);
    }

    public override void OnSkip()
    {
        if (_closeStarted)
        {
            _animator.SetTrigger(ANIM_HASH_SKIP);
        }
    }

    public override void OnCountUpFinished()
    {
    }

    private void Reset()
    {
        _congratulationsContainer.SetActive(false);
        _freespinsContainer.SetActive(false);
        _retriggerContainer.SetActive(false);
        _animator.SetBool(ANIM_HASH_CONGRATULATIONS, false);
        _animator.SetBool(ANIM_HASH_FREESPINS, false);
        _animator.SetBool(ANIM_HASH_RETRIGGER, false);
        // Clearing the triggers drops any play, close or skip left pending from an earlier
        // showing, which would otherwise be consumed on a later transition.
        _animator.ResetTrigger(ANIM_HASH_PLAY);
        _animator.ResetTrigger(ANIM_HASH_CLOSE);
        _animator.ResetTrigger(ANIM_HASH_SKIP);
        _autoClose = _autoCloseCache;
        _autoCloseDelay = _autoCloseTimeCache;
        _closeStarted = false;
    }
}
