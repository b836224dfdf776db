/*
 * Drives the scatter jackpot bar. Prize labels scale with the bet, bars stay greyed until the bet
 * reaches their unlock amount, and buttons jump the bet to an unlock level. After each reel stop
 * and each nudge, it reads how many jackpot symbols the nudge view currently shows. It then moves
 * highlight effects and tiered sounds to the matching bar. Bet changes and spin starts hide all
 * effects, so highlights only reflect the latest nudge state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CustomScatterJackpotsBar : MonoBehaviour
{
    private JackpotNudgeMechanicView _nudgeView;
    private CustomScatterJackpots _mechanic;
    private SlotMachine _slotMachine;
    private int _jpsShowing;
    private UiManagerSlotMachine _uiManagerSlotMachine;
    private FCSoundClip _betIncreaseSfx;

    public TextBoxProxy[] _prizeTexts;
    public TextBoxProxy[] _minBetTexts;
    public GameObject[] _inactiveBars;
    public Button[] _setBetLevelButtons;
    public FCSoundClip[] _tieredSfx;

    public GameObject _vfxEarnedHighlight;
    public GameObject _vfxOverHighlight;
    public GameObject _vfxJackpotEarned;
    public GameObject _vfxJackpotOver;
    public Vector3 _vfxScaleIncrement;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _uiManagerSlotMachine = _slotMachine._uiManagerSlotMachine;
        _mechanic = _slotMachine._model.GetCustomMechanics<CustomScatterJackpots>();

        _slotMachine.OnSpinStart += OnSpinStart;
        _slotMachine.OnBetAmountChange += OnBetAmountChange;
        // Called once directly so the labels and bars match the starting bet before any change
        // event.
        OnBetAmountChange(_slotMachine._model._currentBetAmount);

        // be safe if/when button sounds change later: grab the `+` button's sound data 
        _betIncreaseSfx = _uiManagerSlotMachine._betPlus.GetComponent<CustomBetButtonSounds>()._singleSound;

        // The UI arrays here are index-aligned with the mechanic's arrays and must be no longer
        // than the arrays they read.
        for (int i = 0; i < _minBetTexts.Length; i++)
        {
            _minBetTexts[i].text = _mechanic._minBetUnlock[i].ToString("N0");
        }

        DisableAllVfx();
        SetupButtons();
    }

    private void Start()
    {
        // OnDestroy unsubscribes from this view, so it relies on Start having found it.
        _nudgeView = _slotMachine.GetMechanicsView<JackpotNudgeMechanicView>();
        _slotMachine.OnReelsStopped += OnDidNudge;
        _nudgeView.OnDidNudge += OnDidNudge;
    }

    private void OnDestroy()
    {
        _slotMachine.OnReelsStopped -= OnDidNudge;
        _nudgeView.OnDidNudge -= OnDidNudge;
        _slotMachine.OnBetAmountChange -= OnBetAmountChange;
        _slotMachine.OnSpinStart -= OnSpinStart;
    }

    private void OnDidNudge()
    {
        // The shown count is total jackpots minus nudges still to play. Example: trigger count 6,
        // 8 total and 1 nudge left give 7 shown and numJacksRemaining 1, so bar 1 lights up,
        // capped by _maxUnlocked.
        _jpsShowing = _nudgeView._totalJackpots - _nudgeView._remainingNudges;

        int numJacksRemaining = _jpsShowing - _mechanic._triggerCount;
        if (numJacksRemaining >= 0)
        {
            //eg. first JP would add no glow so we are subtracting _triggerCount above
            int clampedJacksUnlocked = Mathf.Min(numJacksRemaining, _mechanic._maxUnlocked);

            // Below the last multiplier index, the earned highlight moves onto that bar and grows
            // by _vfxScaleIncrement per step. At the last index all effects clear and the
            // jackpot-earned effect shows.
            if (clampedJacksUnlocked < _mechanic._jackpotMultipliers.Length - 1)
            {
                Vector3 newScale = Vector3.one + ((float)clampedJacksUnlocked * _vfxScaleIncrement);
                MoveAndResetParticles(_vfxEarnedHighlight, _inactiveBars[clampedJacksUnlocked].transform.position, newScale);
            }
            else
            {
                DisableAllVfx();
                _vfxJackpotEarned.SetActive(true);
            }

            // A count past the unlocked cap marks jackpots the current bet did not unlock, shown
            // with the separate over highlight.
            if (numJacksRemaining > clampedJacksUnlocked)
            {
                if (numJacksRemaining < _mechanic._jackpotMultipliers.Length - 1)
                {
                    Vector3 newScale = Vector3.one + ((float)numJacksRemaining * _vfxScaleIncrement);
                    MoveAndResetParticles(_vfxOverHighlight, _inactiveBars[numJacksRemaining].transform.position, newScale);
                }
                else
                {
                    _vfxOverHighlight.SetActive(false);
                    _vfxJackpotOver.SetActive(true);
                }
            }

            // Sounds are indexed by the unclamped count and skipped when it runs past _tieredSfx.
            PlayTierSfx(numJacksRemaining);
        }
    }

    private void OnBetAmountChange(double betAmount)
    {
        for (int i = 0; i < _prizeTexts.Length; i++)
        {
            double prize = _mechanic._jackpotMultipliers[i];
            // Example: multiplier 50 at bet 1,000 shows 50,000 as currency with no decimals.
            _prizeTexts[i].text = (prize * betAmount).ToString("C0");
        }

        for (int i = 0; i < _inactiveBars.Length; i++)
        {
            // A bar stays greyed while the current bet is below its unlock amount.
            _inactiveBars[i].SetActive(_slotMachine._model._currentBetAmount < _mechanic._minBetUnlock[i]);
        }

        DisableAllVfx(); //when bet changes, kill all vfx, nudge comes next spin with any updates animating
    }

    private void OnSpinStart()
    {
        DisableAllVfx();
    }

    private void DisableAllVfx()
    {
        _vfxEarnedHighlight.SetActive(false);
        _vfxJackpotEarned.SetActive(false);
        _vfxOverHighlight.SetActive(false);
        _vfxJackpotOver.SetActive(false);
    }

    private void PlayTierSfx(int sfxIndex)
    {
        if (sfxIndex < _tieredSfx.Length && FCSoundClip.IsValid(_tieredSfx[sfxIndex]))
        {
            AudioPlayer.instance.PlaySoundEffect(_tieredSfx[sfxIndex]);
        }
    }

    private void MoveAndResetParticles(GameObject particleParent, Vector3 newPos, Vector3 newScale)
    {
        // Toggling the object off and on around the move restarts the effects under it at the new
        // position and scale.
        particleParent.SetActive(false);
        particleParent.transform.position = newPos;
        particleParent.transform.localScale = newScale;
        particleParent.SetActive(true);
    }

    private void SetupButtons()
    {
        for (int i = 0; i < _setBetLevelButtons.Length; i++)
        {
            // Copied into a local so each listener captures its own amount rather than the shared
            // loop index.
            int bet = _mechanic._minBetUnlock[i];
            _setBetLevelButtons[i].onClick.AddListener(() => SetBetButton(bet));
        }
    }

    private void SetBetButton(double bet)
    {
        // Ignored while betting is locked or a spin is running or ending.
        if (_slotMachine.CanChangeBet() && !_slotMachine.IsSpinningOrEndOfSpin)
        {
            _slotMachine.SetBetIndexByAmount(bet);
            PlayBetIncreaseSfx();
            FC.Debug.Log("CustomScatterJackpotsView: SetBetButton - bet set by jackpot bar button.");
        }
    }

    private void PlayBetIncreaseSfx()
    {
        if (FCSoundClip.IsValid(_betIncreaseSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_betIncreaseSfx);
        }
    }
}
