/*
 * Drives the end-of-spin sequence. It collects every FlowMechanics component under this object,
 * sorts them by executionOrder and initialises them. After each spin it runs those whose ShouldRun
 * returns true, one after another. It registers with Core on Awake, unregisters on destroy, and
 * switches on the theme's new-flow flag on the shared SlotMachine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FC;
using UnityEngine;

public class SlotMachineFlow : MonoBehaviour, IRequireSlotMachine {
    public SlotMachine _slotMachine { get; set; }

    public float _flowStartTime { get; private set; }

    public float _paylinesStartTime { get; set; }

    public FlowMechanics _activeMechanics { get; private set; }

    private List<FlowMechanics> _mechanics;

    private void Awake() {
        FC.Debug.Log($"{nameof(SlotMachineFlow)}: registered");

        Core.Register(this);
        _slotMachine = SlotMachine.instance;
        _slotMachine._themeConfig._useNewFlow = true;
    }

    private IEnumerator Start() {
        // Waits one frame before initialising. Until then _mechanics is null, so GetMechanics and
        // ReelsHaveStopped must not be called.
        yield return null;
        InitMechanics();
    }

    private void InitMechanics() {
        _mechanics = new List<FlowMechanics>();
        _mechanics.AddRange(GetComponentsInChildren<FlowMechanics>());
        // List.Sort is not stable, so mechanics with equal executionOrder have no guaranteed
        // relative order.
        _mechanics.Sort((m1, m2) => {
            if (m1.executionOrder > m2.executionOrder) {
                return 1;
            }
            if (m1.executionOrder < m2.executionOrder) {
                return -1;
            }
            return 0;
        });

        for (int i = 0; i < _mechanics.Count; i++) {
            FlowMechanics m = _mechanics[i];
            m.Init(this);
        }
    }

    private void OnDestroy() {
        if (_mechanics != null) {
            for (int i = 0; i < _mechanics.Count; i++) {
                FlowMechanics m = _mechanics[i];
                if (m != null) {
                    m.Unload();
                }
            }
        }

        Core.Unregister(this);

        if (UiManager.instance != null) {
            // Hides the loading overlay after a delay. UiManager is checked again inside because
            // it may be gone by the time the callback runs.
            HelperMethods.CallAfterDelay(() => {
                if (UiManager.instance != null) {
                    UiManager.instance.HideBackToLobbyLoading("UIManager: Normal Lobby Load");
                }
            });
        }
    }

    /// <summary>
    /// Returns the first mechanic assignable to T, so a subclass also matches. Returns null, with a
    /// log message, when none does.
    /// </summary>
    public T GetMechanics<T>() where T : FlowMechanics {
        T mechanics = (T) _mechanics.Find((m) => m is T);
        if (mechanics == null) {
            FC.Debug.Log("Mechanics not found " + typeof(T));
        }
        return mechanics;
    }

    public FlowMechanics GetCustomMechanics(string name) {
        // Matches the runtime type's short name, without its namespace.
        FlowMechanics mechanics = _mechanics.Find(m => m.GetType().Name == name);
        if (mechanics == null) {
            FC.Debug.Log("Mechanics not found " + name);
        }
        return mechanics;
    }

    public void ResetFlowStartTime() {
        _flowStartTime = Time.unscaledTime;
    }

    public IEnumerator ReelsHaveStopped() {
        // The state change, the stop events and the summary update all happen before any
        // mechanic's ShouldRun is asked.
        _flowStartTime = Time.unscaledTime;

        _slotMachine._triedToSpin = false;
        _slotMachine._isHandlingEndOfSpin = true;
        _slotMachine.ChangeState(SlotMachine.State.HandlingResults);
        _slotMachine.EmitOnBeforeReelsStopped();
        _slotMachine.EmitOnReelsStopped();
        _slotMachine.SetLastSummaryAndLastWinSummary();
        _slotMachine.EmitOnAfterSpinResultCalculation();

        if (_slotMachine._model._isFreeSpinningOrWonFreeSpins) {
            // Free spinning counts as done once free plus special spins left reach zero or below.
            // Mechanics later in this pass can then read _doneFreeSpinning.
            if (_slotMachine._model._numFreeSpins + _slotMachine._model._numSpecialSpins <= 0) {
                _slotMachine._doneFreeSpinning = true;
            }
        }

        // Mechanics run in sorted order, and each blocking coroutine finishes before the next
        // ShouldRun is checked. _activeMechanics names the one currently being handled. Under the
        // gameplay simulator only mechanics with _runDuringBankroll run, started without waiting.
        foreach (FlowMechanics m in _mechanics) {
            _activeMechanics = m;
            if (m.ShouldRun()) {
                if (!_slotMachine._gameplaySimulator) {
                    yield return StartCoroutine(m.ReelsHaveStopped());
                } else {
                    if (m._runDuringBankroll) {
                        StartCoroutine(m.ReelsHaveStopped());
                    }
                }
            }
            _activeMechanics = null;
        }

        // Outside the simulator, one more frame passes before the flow coroutine ends.
        if (!_slotMachine._gameplaySimulator) {
            yield return 1;
        }
    }
}
