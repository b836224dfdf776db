/*
 * Shows a count of bullets in a clip as a stack of pooled bullet objects inside a container, with
 * a spring graphic beside it. Awake records the container's resting position and the spring's
 * resting size, then builds the pool. SetBulletCount moves the container down and shortens the
 * spring by one bullet height per bullet. It shows the first count bullets and hides the rest,
 * animating along a curve when asked. Targets are computed from the resting values, while each
 * animation starts from the current values, so an interrupted animation continues smoothly toward
 * its new target.
 */
using System.Collections;
using ZENLANIX;
using TMPro;
using UnityEngine;

public class SurvivorsBulletClip : MonoBehaviour
{
    [Header("Bullets")]
    [SerializeField] private int _bulletCount = 20;
    [SerializeField] private Transform _bulletPrefab;
    
    [Header("Mechanism")]
    [SerializeField] private RectTransform _bulletContainer;
    [SerializeField] private RectTransform _spring;
    [SerializeField] private float _mechanismAnimationDuration = 0.5f;
    public AnimationCurve _mechanismAnimationCurve;
    
    /// <summary>
    /// Vertical step per bullet, used both to place pooled bullets and to offset the container and
    /// the spring.
    /// </summary>
    [SerializeField] private float _bulletHeight = 20f;
    
    /// <summary>
    /// Empty until Awake, so a count above 0 is rejected before the pool exists.
    /// </summary>
    private GameObject[] _bullets = new GameObject[0];

    /// <summary>
    /// Rest pose captured in Awake; every target position and size is measured from these values,
    /// not from the current ones.
    /// </summary>
    private Vector3 _bulletContainerStartPos = Vector3.zero;
    private Vector2 _springStartSize;
    /// <summary>
    /// Handle kept so that a new request stops the animation still running.
    /// </summary>
    private Coroutine _countRoutine;

    private void Awake()
    {
        _bulletContainerStartPos = _bulletContainer.localPosition;
        _springStartSize = _spring.sizeDelta;
        SetupBullets();
    }

    /// <summary>
    /// Bullet i sits at y = i * _bulletHeight; with a height of 20, bullet 3 sits at y = 60. All
    /// bullets start inactive.
    /// </summary>
    private void SetupBullets()
    {
        _bullets = new GameObject[_bulletCount];

        for (int i = 0; i < _bulletCount; i++)
        {
            GameObject bullet = Instantiate(_bulletPrefab).gameObject;
            _bullets[i] = bullet;
            
            bullet.SetActive(false);
            
            bullet.transform.SetParent(_bulletContainer, false);
            UITools.SetLayer(bullet, _bulletContainer.gameObject.layer);
            
            bullet.transform.localPosition = new Vector3(0, i * _bulletHeight, 0);
        }
    }

    /// <summary>
    /// Stopping the previous coroutine leaves the container mid-move, and the new one starts
    /// lerping from there.
    /// </summary>
    public void SetBulletCount(int count, bool animate = true)
    {
        if (_countRoutine != null)
        {
            StopCoroutine(_countRoutine);
        }
        _countRoutine = StartCoroutine(SetBulletCountRoutine(count, animate));
    }

    /// <summary>
    /// Empties the clip instantly, with no animation.
    /// </summary>
    public void ResetBulletCount()
    {
        SetBulletCount(0, false);
    }

    private IEnumerator SetBulletCountRoutine(int count, bool animate = true)
    {
        // Counts from 0 to the pool size are valid; with 20 bullets, 20 is accepted and 21 is
        // logged and ignored without any change.
        if (count > _bullets.Length || count < 0)
        {
            ZENLANIX.Debug.LogError($"[SurvivorsBulletClip] count={count}. Number is out of range!");
            yield break;
        }
        
        // A count of 5 at a height of 20 puts the container 100 units below its rest position and
        // makes the spring 100 units shorter than its starting size.
        float positionOffset = count * -_bulletHeight;
        
        Vector3 containerStartPosition = _bulletContainer.localPosition;
        Vector3 containerEndPosition = _bulletContainerStartPos + new Vector3(0, positionOffset, 0);
        
        float springHeightOffset = count * -_bulletHeight;
        
        Vector2 springStartSize = _spring.sizeDelta;
        Vector2 springEndSize = _springStartSize + new Vector2(0, springHeightOffset);

        // Surplus bullets are hidden before the animation, and newly needed ones are shown only
        // after it ends.
        for (int i = count; i < _bulletCount; i++)
        {
            if (_bullets[i].activeSelf)
            {
                _bullets[i].SetActive(false);
            }
        }

        if (animate)
        {
            float time = 0f;
            float curveValue = 0f;
        
            while (time < _mechanismAnimationDuration)
            {
                // The curve is sampled at raw elapsed seconds, so its time axis is in seconds over
                // _mechanismAnimationDuration.
                curveValue = _mechanismAnimationCurve.Evaluate(time);

                _bulletContainer.localPosition = Vector3.Lerp(containerStartPosition, containerEndPosition, curveValue);
                _spring.sizeDelta = Vector2.Lerp(springStartSize, springEndSize, curveValue);
            
                time += Time.deltaTime;
            
                yield return null;
            }
        }
        
        for (int i = 0; i < count; i++)
        {
            if (!_bullets[i].activeSelf)
            {
                _bullets[i].SetActive(true);
            }
        }
        
        // Snaps to the exact target after the loop, or immediately when animate is false.
        _bulletContainer.localPosition = containerEndPosition;
        _spring.sizeDelta = springEndSize;
    }
    
}
