/*
 * Plays the nudges that WildReelNudge recorded. Before reels spin, or on quick stop, OffsetReels
 * shifts each nudged reel's final stop by its nudge distance. After the reels stop, RunView raises
 * a rumble event, lights anticipation on every reel and moves each reel by the same distance in
 * list order. It then clears the list so ShouldRun turns false.
 */
using System.Collections;
using UnityEngine;

public class WildReelNudgeView : CustomMechanicsView {
    private WildReelNudge _mechanic;
    public AnimationCurve _nudgeCurve;
    public float _nudgeAnimTime;
    public FCSoundClip _nudgeSound;
    public FCSoundClip _singleReelNudgeSound;
    public GameEvent _reelRumbleEvent;
    public float _startDelay = 1.5f;

    /// <summary>
    /// Tracks whether a nudge sound already covers the next nudge; a delayed nudge clears it so the
    /// single-reel sound plays for that nudge.
    /// </summary>
    private bool _nudgeSoundPlaying = false;

    protected override void Init() {
        base.Init();
        _mechanic = SlotMachine.instance._model.GetCustomMechanics<WildReelNudge>();
        SlotMachine.instance.OnBeforeSpinReels += OffsetReels;
        ReelSpinManager.instance.OnQuickStop += OffsetReels;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        SlotMachine.instance.OnBeforeSpinReels -= OffsetReels;
        ReelSpinManager.instance.OnQuickStop -= OffsetReels;
    }

    public override bool ShouldRun() {
        return !_mechanic._reelNudges.IsNullOrEmpty();
    }

    private void OffsetReels() {
        if (ShouldRun()) {
            for (int i = 0; i < _mechanic._reelNudges.Count; i++)
            {
                var nudge = _mechanic._reelNudges[i];

                var distance = nudge._nudgeDistance;
                
                ReelSpinManager.instance.OffsetFinalReelCut(nudge._reel, distance);
            }
        }
    }

    public override IEnumerator RunView() {
        if (ShouldRun()) {
            _reelRumbleEvent.Raise();
            AudioPlayer.instance.PlaySoundEffect(_nudgeSound);
            _nudgeSoundPlaying = true;

            var totalReels = ReelManagerView.instance._NumReels;
            for (int i = 0; i < totalReels; i++) {
                ReelManagerView.instance.SetAnticipationActive(i, true);
            }

            yield return new WaitForSeconds(_startDelay);

            for (int i = 0; i < _mechanic._reelNudges.Count; i++) {
                WildReelNudge.ReelNudge nudge = _mechanic._reelNudges[i];
                // Only nudges delayed by WildReelNudge pause here, and each pause restarts the
                // single-reel sound.
                if (nudge._nudgeDelay > 0f) {
                    _nudgeSoundPlaying = false;
                    yield return new WaitForSeconds(nudge._nudgeDelay);
                }

                if (!_nudgeSoundPlaying) {
                    AudioPlayer.instance.PlaySoundEffect(_singleReelNudgeSound);
                    _nudgeSoundPlaying = true;
                }
                // Waits for each reel's nudge to finish before the next one starts.
                yield return ReelManagerView.instance.NudgeReel(nudge._reel, nudge._nudgeDistance, _nudgeCurve, _nudgeAnimTime);
            }

            yield return new WaitForSeconds(1f);

            for (int i = 0; i < totalReels; i++) {
                ReelManagerView.instance.SetAnticipationActive(i, false);
            }

            _mechanic._reelNudges.Clear();
        }
    }
    
    /// <summary>
    /// Lights anticipation on one reel for the length of a nudge animation, then turns it off.
    /// </summary>
    private IEnumerator ActivateReelVfx(int reelId) {
        ReelManagerView.instance.SetAnticipationActive(reelId, true);
        yield return new WaitForSeconds(_nudgeAnimTime);
        ReelManagerView.instance.SetAnticipationActive(reelId, false);
    }
}
