/*
 * Shows a free-spins banner through BigWinText for a new award or a retrigger. Init looks up the
 * machine and BigWinText. When a SlotMachineFlow exists it subscribes to nothing and ShowBanner is
 * left for outside callers; otherwise the start and retrigger events call it directly, and Unload
 * removes those handlers only in that case.
 */
using UnityEngine;
using DG.Tweening;

public class CustomFreeSpinsBanner : CustomMechanicsView, IRequireBigWin, IRequireSlotMachine {
    public Alignment _alignment;

    private const string _message = "%FREE_SPINS% FREE SPINS WON!";
    private const string _messageGuam = "<sprite=0>%FREE_SPINS% DIAMOND SPINS!";
    private const string _rotatorText = "TAP TO START";
    private const float _message1Time = 3f;

    private const string _messageFreeSpin = "+%FREE_SPINS% FREE SPINS!";
    private const string _messageFreeSpinGuam = "<sprite=0>+%FREE_SPINS% DIAMOND SPINS!";
    private const string _rotatorTextFreeSpin = "TAP TO CONTINUE";
    private const float _message2Time = 3f;

    private bool _useNewFlow;

    public float _bannerAnimationTime = -1f;

    public enum Alignment {
        CenterOnReels,
        CenterOnScreen
    }

    public SlotMachine _slotMachine { get; set; }
    public BigWinText _bigWin { get; set; }

    protected override void Init() {
        _slotMachine = SlotMachine.instance;
        _bigWin = Core.Get<BigWinText>();
        if (Core.Exists<SlotMachineFlow>()) {
            _useNewFlow = true;
        } else {
            _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
            _slotMachine.OnRetriggerFreeSpins += OnRetriggerFreeSpins;
        }
    }

    protected override void Unload() {
        if (!_useNewFlow) {
            _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
            _slotMachine.OnRetriggerFreeSpins -= OnRetriggerFreeSpins;
        }
    }

    private void OnStartFreeSpins(int numFreeSpins) {
        ShowBanner(numFreeSpins, false);
    }

    private void OnRetriggerFreeSpins(int numFreeSpins) {
        ShowBanner(numFreeSpins, true);
    }

    /// <summary>
    /// Shows nothing during the free-spins summary state or for a count of zero.
    /// </summary>
    public void ShowBanner(int numFreeSpins, bool retrigger) {
        if (_slotMachine._state == SlotMachine.State.FreeSpinsSummary) {
            return;
        }
        if (numFreeSpins != 0) {
            TournamentDataManager tournamentMgr = TournamentDataManager.instance;
            GameSettings gameSettings = GameSettings.instance;
            bool style = tournamentMgr.GuamStyleTournamentPoints();
            // Picks one of four templates by retrigger and the Guam-style tournament setting, then
            // fills in the count: ten spins on a plain first trigger give "10 FREE SPINS WON!".
            string message  = retrigger ? (style ? _messageFreeSpinGuam : _messageFreeSpin) : (style ? _messageGuam : _message);
            string finalMsg = message.Replace("%FREE_SPINS%", numFreeSpins.ToString());
            BigWinText.CustomBigWin.Message msg = new BigWinText.CustomBigWin.Message(finalMsg);
            msg._source = BigWinText.CustomBigWin.Message.Source.FreeSpinsStart;
            // Tap prompt and message timings are set only when there is no start delay; otherwise
            // the message keeps its defaults.
            if (gameSettings._freeSpinsStartDelay == 0) {
                msg._rotatorText = retrigger ? _rotatorTextFreeSpin : _rotatorText;
                msg._message1Time = _message1Time;
                msg._message2Time = _message2Time;
            }
            // Any _bannerAnimationTime of zero or less, including the -1 default, falls back to
            // 2.5 s.
            if (_bannerAnimationTime > 0)
            {
                _bigWin.ShowFreeSpins(msg, _bannerAnimationTime);
            }
            else
            {
                _bigWin.ShowFreeSpins(msg, 2.5f);
            }
        }
    }
}
