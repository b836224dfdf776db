/*
 * Plays a small-win tune after the reels stop when the spin paid out but was not a big win. It
 * records the tune's count-up length in _lastTuneDuration. Settings decide whether it also plays
 * during free spins, on the spin that awards them, or on retriggers. The theme config maps the
 * win-to-bet multiplier to a tier, and the tier to a sound and a count-up time, with separate
 * tables in free-spin visual mode.
 */
using System.Collections;
using UnityEngine;

public class SmallWinFlow : FlowMechanics, IRequireGameSettings, IRequireSlotMachine {
    [SerializeField] private Settings _settings = new Settings();

    public GameSettings _gameSettings { get; set; }

    public SlotMachine _slotMachine { get; set; }

    private SlotMachineModel _model;
    private SlotMachineThemeConfig _themeConfig;

    public float _lastTuneDuration { get; private set; }

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);

        _gameSettings = Core.Get<GameSettings>();
        _slotMachine = _flow._slotMachine;
        _model = _slotMachine._model;
        _themeConfig = _slotMachine._themeConfig;
    }

    public override bool ShouldRun() {
        if (!_settings._showInFreeSpins && _slotMachine._isFreeSpinningOrWonFreeSpins) {
            return false;
        }

        if (!_settings._showOnWonFreeSpins && _slotMachine.WonFreeSpins()) {
            return false;
        }

        if (!_settings._showOnFreeSpinsRetriggers && _slotMachine.WonMoreFreeSpins()) {
            return false;
        }

        // Any positive win not flagged big counts as small; there is no lower threshold here.
        double winAmount = _model._currentSpinResultSummary._totalPayout;
        bool gotSmallWin = !_model._gotBigWin && winAmount > 0;
        if (gotSmallWin) {
            return true;
        }

        return false;
    }

    public override IEnumerator ReelsHaveStopped() {
        yield return null;

        double winAmount = _model._currentSpinResultSummary._totalPayout;
        if (winAmount > 0) {
            // For example, 50 won on a 10 bet gives a multiplier of 5, which the theme maps to a
            // tier. A tier of -1 plays nothing.
            double winMultiplier = winAmount / _model._lastBetAmount;
            if (SlotMachine.instance._inFreeSpinModeVfx) {
                int type = _themeConfig.GetFSSmallWinType((float)winMultiplier);
                FCSoundClip soundClip = _themeConfig.GetFSSmallWinSoundClip(type);
                // The free-spin clip is fetched before the tier is checked, but it plays only when
                // both are valid. _lastTuneDuration keeps its previous value when no tune plays.
                if (type != -1 && FCSoundClip.IsValid(soundClip)) {
                    AudioPlayer.instance.PlaySoundEffect(soundClip, group: AudioPlayer.SoundGroup.Important);
                    _lastTuneDuration = _themeConfig.GetFSSMallWinCountUpTime(type);
                }
            } else {
                int type = _themeConfig.GetSmallWinType((float)winMultiplier);
                if (type != -1) {
                    FCSoundClip soundClip = _themeConfig.GetSmallWinSoundClip(type);
                    if (FCSoundClip.IsValid(soundClip)) {
                        AudioPlayer.instance.PlaySoundEffect(soundClip, group: AudioPlayer.SoundGroup.Important);
                        _lastTuneDuration = _themeConfig.GetSmallWinCountUpTime(type);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inspector switches read by ShouldRun. The two free-spin-award flags default to allowing the
    /// tune.
    /// </summary>
    [System.Serializable] public class Settings {
        public bool _showInFreeSpins;
        public float _minDelay;
        public bool _showOnWonFreeSpins = true;
        public bool _showOnFreeSpinsRetriggers = true;
    }
}
