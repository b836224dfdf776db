/*
 * Presents the win streak. When special spinning starts, it plays a start sound and either a
 * spawned Spine animation or a flying text. It then holds OnBeforeSpinReelsBlocking until that
 * presentation finishes. Without a SlotMachineFlow it hooks the mechanic reset, spin start and
 * blocking events itself. With one, CustomWildStreakBannerFlow calls the blocking coroutine
 * instead. _playedFirstSound chooses between first-time and repeat sounds. A mechanic reset clears
 * it only on the next blocking call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomWildStreakView : MonoBehaviour
{
    public FCSoundClip _startSound;
    public FCSoundClip _animHold;
    public FCSoundClip _laughingHead;
    public FlyingText _winStreakText;
    public InIdleOutSpineAnimation _anim;

    bool _playedFirstSound;
    /// <summary>
    /// Set by OnReset and consumed at the start of the next OnBeforeSpinReelsBlocking.
    /// </summary>
    bool _markReset;
    /// <summary>
    /// True while a start presentation is on screen; the blocking coroutine waits for it to turn
    /// false.
    /// </summary>
    bool _blockSlotMachine;
    bool _useNewFlow;

    /// <summary>
    /// One entry per reel, sized in Awake and overwritten in OnReelsHaveStopped with the last seen
    /// board position and lock state.
    /// </summary>
    List<int> _lastPositions = new List<int>();
    List<bool> _lastLocked = new List<bool>();
    int _prevCurrentReel = -1;

    CustomWinStreak _mechanics;
    SlotMachine _slotMachine;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _mechanics = _slotMachine._model.GetCustomMechanics<CustomWinStreak>();

        // With the flow present, none of the events are subscribed, and OnDestroy uses _useNewFlow
        // to skip the matching removals.
        if (Core.Exists<SlotMachineFlow>())
        {
            _useNewFlow = true;
        }
        else
        {
            _mechanics.OnReset += OnReset;
            _slotMachine.OnSpinStart += OnSpinStart;
            _slotMachine.OnBeforeSpinReelsBlocking.Add(OnBeforeSpinReelsBlocking);
        }

        for (int i = 0; i < _slotMachine._model._reelsConfig._NumReels; i++)
        {
            _lastPositions.Add(-1);
            _lastLocked.Add(false);
        }
    }

    void OnDestroy()
    {
        if (!_useNewFlow)
        {
            _mechanics.OnReset -= OnReset;
            _slotMachine.OnSpinStart -= OnSpinStart;
            _slotMachine.OnBeforeSpinReelsBlocking.Remove(OnBeforeSpinReelsBlocking);
        }
    }

    public IEnumerator OnReelsHaveStopped()
    {
        var scmm = _slotMachine._model._symbolCollectionManagerModel;
        Debug.LogError("view: curr " + _mechanics._currentReel);
        for (int i = 0; i < _slotMachine._model._reelsConfig._NumReels; i++)
        {
            // Detects reels that became locked since the previous stop by comparing with the
            // cached lock state.
            if (scmm._lockedReels[i] && !_lastLocked[i])
            {
                Debug.LogError("view: locked" + i + "  " + _mechanics._currentReel);
            }

            _lastPositions[i] = scmm._lastFinalBoardPositions[i];
            _lastLocked[i] = scmm._lockedReels[i];
        }

        yield return null;
    }

    public IEnumerator OnBeforeSpinReelsBlocking()
    {
        // The reset is applied here, before the start sound, so the first spin of a new streak
        // plays the first-time sounds.
        if (_markReset)
        {
            _markReset = false;
            _playedFirstSound = false;
        }

        if (!_slotMachine.IsSpecialSpinning())
        {
            yield break;
        }

        TryPlaySound(_startSound);
        PlayStartAnimation();
        _playedFirstSound = true;

        // Holds the reels from spinning until either Flow or the flying text callback clears the
        // flag. Unity treats the yielded integer as a one-frame wait.
        while (_blockSlotMachine)
        {
            yield return 1;
        }
    }

    void OnSpinStart()
    {
        if (_slotMachine.IsSpecialSpinning())
        {
            // A repeat spin plays the laughing head sound. Before any start sound has played, a
            // random exclamation is used instead.
            if (_playedFirstSound)
            {
                TryPlaySound(_laughingHead);
            }
            else
            {
                ReelSpinManager.instance._audio.PlayRandomExclamation();
            }
            UiManagerLights.instance.PlayLaughingHeadAnimation();
        }
    }

    void OnReset()
    {
        _markReset = true;
    }

    void PlayStartAnimation()
    {
        if (_anim != null)
        {
            // The Spine instance sits at the reels holder's origin. Flow keeps the machine blocked
            // until the object is destroyed.
            var anim = Instantiate(_anim);
            anim.transform.parent = SlotMachine.instance._reelsHolder;
            anim.transform.localPosition = Vector3.zero;
            StartCoroutine(Flow(anim.gameObject));
        }
        else
        {
            if (_winStreakText == null)
            {
                return;
            }

            // Set before the text plays and cleared in its completion callback.
            _blockSlotMachine = true;
            var wsText = Instantiate(_winStreakText);
            // The first callback plays an exclamation if a start sound already played in this
            // streak, otherwise the hold sound.
            wsText.PlayAnimation(
                _playedFirstSound ? new System.Action(() => { ReelSpinManager.instance._audio.PlayRandomExclamation(); }) : new System.Action(() => { TryPlaySound(_animHold); }),
                () => { _blockSlotMachine = false; }
            );
        }
    }

    IEnumerator Flow(GameObject go)
    {
        _blockSlotMachine = true;
        // Unity's overloaded null check turns true once the spawned object is destroyed, which
        // ends the wait.
        while (go != null)
        {
            yield return null;
        }
        _blockSlotMachine = false;
    }

    void TryPlaySound(FCSoundClip clip, float delay = 0f)
    {
        if (FCSoundClip.IsValid(clip))
        {
            AudioPlayer.instance.PlaySoundEffect(clip, delay);
        }
    }
}
