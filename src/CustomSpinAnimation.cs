/*
 * Shows a spin-effect object over the reels while they spin. It appears on spin start and is
 * hidden DISABLE_DELAY seconds after the reels stop.
 */
using System.Collections;
using UnityEngine;

public class CustomSpinAnimation : MonoBehaviour
{
    public Transform _animationPrefab;

    /// <summary>
    /// Seconds between the reels stopping and the effect being hidden.
    /// </summary>
    private const float DISABLE_DELAY = 0.7f;

    private Transform _animation;
    private SlotMachine _slotMachine;
    private IEnumerator _disableCor;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;

        if (_animationPrefab != null)
        {
            // The instance sits at the reels holder's x and y with z forced to 0, then is parented
            // to this object.
            Vector3 pos = new Vector3(_slotMachine._reelsHolder.position.x, _slotMachine._reelsHolder.position.y, 0f);
            _animation = Instantiate(_animationPrefab, pos, Quaternion.identity);
            _animation.parent = transform;
        }

        // Also assigns _disableCor, so the StopCoroutine calls in the spin handlers always receive
        // a coroutine. The freshly created effect stays visible until this first delay ends.
        DisableAnimation();

        _slotMachine.OnSpinStart += OnSpinStart;
        _slotMachine.OnReelsStopped += OnReelsStopped;
    }

    private void OnDestroy()
    {
        DestroyAnimation();

        _slotMachine.OnSpinStart -= OnSpinStart;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
    }

    private void OnSpinStart()
    {
        // Cancels any pending hide, so the effect from a fast respin is not switched off by the
        // previous spin's delay.
        StopCoroutine(_disableCor);
        EnableAnimation();
    }

    private void OnReelsStopped()
    {
        // Restarts the delay instead of stacking a second hide coroutine.
        StopCoroutine(_disableCor);
        DisableAnimation();
    }

    private void EnableAnimation()
    {
        if (_animation != null)
        {
            _animation.gameObject.SetActive(true);
        }
    }

    private void DisableAnimation()
    {
        _disableCor = DisableAnimationCor();
        StartCoroutine(_disableCor);
    }

    private IEnumerator DisableAnimationCor()
    {
        yield return new WaitForSeconds(DISABLE_DELAY);

        if (_animation != null)
        {
            _animation.gameObject.SetActive(false);
        }
    }

    private void DestroyAnimation()
    {
        if (_animation != null)
        {
            Destroy(_animation.gameObject);
            _animation = null;
        }
    }
}
