/*
 * On every payout event, spawns an animation prefab over the reels, parents it here and destroys
 * it after three seconds. It is skipped when the payout is not positive or a free-spins trigger
 * animation on the same object has fired.
 */
using UnityEngine;

public class CustomWinAnimation : MonoBehaviour
{
    public Transform _animationPrefab;
    Transform _animation;

    CustomFreeSpinsTriggerAnimation _fsAnim;
    SlotMachine _slotMachine;

    void Awake()
    {
        _fsAnim = GetComponent<CustomFreeSpinsTriggerAnimation>();
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnPayout += OnPayout;
    }

    void OnDestroy()
    {
        _slotMachine.OnPayout -= OnPayout;
    }

    void OnPayout()
    {
        bool triggerAnim = true;

        // Lets a free-spins trigger take precedence over the regular win animation.
        if (_fsAnim != null && _fsAnim._triggered)
        {
            triggerAnim = false;
        }

        double payoutAmount = _slotMachine._model._currentSpinResultSummary._totalPayout;
        if (payoutAmount <= 0)
        {
            triggerAnim = false;
        }

        if (!triggerAnim)
        {
            return;
        }

        if (_animationPrefab != null)
        {
            // Uses the reels holder's x and y but forces z to zero.
            Vector3 pos = new Vector3(_slotMachine._reelsHolder.position.x, _slotMachine._reelsHolder.position.y, 0);
            _animation = Instantiate(_animationPrefab, pos, Quaternion.identity) as Transform;
            _animation.parent = transform;

            // The spawned copy is removed after a fixed three seconds, whatever the prefab's own
            // length.
            Destroy(_animation.gameObject, 3f);
        }
        else
        {
            FC.Debug.LogError("Animation not set.");
        }
    }
}
