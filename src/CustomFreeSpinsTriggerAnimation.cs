/*
 * Spawns a short-lived trigger animation at the reels' position when free spins start. It sets
 * _triggered, which stays true until all reels next stop. The instance is parented to this object
 * and destroyed after three seconds.
 */
using UnityEngine;

public class CustomFreeSpinsTriggerAnimation : MonoBehaviour
{
    public Transform _animationPrefab;

    private Transform _animation;
    private SlotMachine _slotMachine;

    public bool _triggered { get; private set; }

    void Awake()
    {
        _slotMachine = SlotMachine.instance;

        _slotMachine.OnReelsStopped += OnReelsStopped;
        _slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
    }

    void OnDestroy()
    {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
    }

    private void OnReelsStopped()
    {
        _triggered = false;
    }

    private void OnStartFreeSpins(int numSpins)
    {
        if (_animationPrefab != null)
        {
            // x and y follow the reels holder, while z is forced to 0.
            Vector3 pos = new Vector3(_slotMachine._reelsHolder.position.x, _slotMachine._reelsHolder.position.y, 0);
            _animation = (Transform)Instantiate(_animationPrefab, pos, Quaternion.identity);
            _animation.parent = transform;
            Destroy(_animation.gameObject, 3);

            // Set only when the prefab exists; a missing prefab logs an error and leaves the flag
            // unchanged.
            _triggered = true;
        }
        else
        {
            FC.Debug.LogError("Animation not set.");
        }
    }
}
