/*
 * Spawns a prefab under the reels holder a set delay after free spins start, and removes it around
 * the free-spin summary. Awake picks the summary event from _destroyBeforeSummary and OnDestroy
 * reads the same flag to unsubscribe, so the flag must not change in between. When the instance
 * has a MaterialPropAnimatorV2, it is faded in on spawn and faded out before being destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// allows to add custom animation when free spins are triggered.
/// </summary>
public class CustomFreeSpinsAnimation : MonoBehaviour {
    public Transform _animationPrefab;
    public float _spawnDelay;
    public bool _destroyBeforeSummary = true;

    public bool _useOverrideVectors;
    public Vector3 _localPos;
    public Vector3 _localScale;

    public bool _usesMatPropAnim;

    private Transform _animation;
    private MaterialPropAnimatorV2 _matPropAnim;
    private SlotMachine _slotMachine;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        if (_destroyBeforeSummary) {
            _slotMachine.OnBeforeFreeSpinsSummary += OnBeforeOrAfterFreeSpinsSummary;
        } else {
            _slotMachine.OnAfterFreeSpinsSummary += OnBeforeOrAfterFreeSpinsSummary;
        }
        _slotMachine.ShouldUseDefaultFreeSpinsEffect += ShouldUseDefaultFreeSpinsEffect;
    }

    private void OnDestroy() {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        if (_destroyBeforeSummary) {
            _slotMachine.OnBeforeFreeSpinsSummary -= OnBeforeOrAfterFreeSpinsSummary;
        } else {
            _slotMachine.OnAfterFreeSpinsSummary -= OnBeforeOrAfterFreeSpinsSummary;
        }
        _slotMachine.ShouldUseDefaultFreeSpinsEffect -= ShouldUseDefaultFreeSpinsEffect;
    }

    private void OnStartFreeSpins(int numSpins) {
        // Removes any instance still alive before a new one is spawned.
        DestroyAnimation();
        StartCoroutine(SpawnAfterDelay());
    }

    private IEnumerator SpawnAfterDelay() {
        yield return new WaitForSeconds(_spawnDelay);
        if (_animationPrefab != null) {
            _animation = Instantiate(_animationPrefab);
            _animation.SetParent(_slotMachine._reelsHolder);
            if (_useOverrideVectors) {
                _animation.localPosition = _localPos;
                _animation.localScale = _localScale;
            } else {
                // Without the override the instance sits at the holder's origin with no rotation,
                // and its scale stays as SetParent left it.
                _animation.localPosition = Vector3.zero;
                _animation.localRotation = Quaternion.identity;
            }

            if (_usesMatPropAnim) {
                _matPropAnim = _animation.GetComponent<MaterialPropAnimatorV2>();
                _matPropAnim.Fade(false, 0);
            }
        }
    }

    private void OnBeforeOrAfterFreeSpinsSummary(double freeSpinPayout) {
        if (_matPropAnim != null) {
            // Destruction waits for the fade-out by being passed as its completion callback.
            _matPropAnim.Fade(true, 0, DestroyAnimation);
        } else {
            DestroyAnimation();
        }
    }

    /// <summary>
    /// Answers false whenever the machine asks, so its default free-spins effect is declined while
    /// this component is subscribed.
    /// </summary>
    private bool ShouldUseDefaultFreeSpinsEffect() {
        return false;
    }

    private void DestroyAnimation() {
        if (_animation != null) {
            Destroy(_animation.gameObject);
            _animation = null;
        }
    }

}
