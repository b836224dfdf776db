/*
 * Pulses a UI element's scale in an endless yoyo between the scale captured in Awake and _scale
 * while enabled, and stops the tween when disabled.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ButtonAttentionGetter : MonoBehaviour
{
    public Vector3 _scale = new Vector3(1.2f, 1.2f, 1);
    public float _time = 1;

    private Vector3 _oScale;
    private RectTransform _rt;
    private Tweener _tween;

	private void Awake()
	{
        _rt = GetComponent<RectTransform>();
        _oScale = _rt.localScale;
	}

    private void OnEnable()
    {
        // Kills any tween left running, so re-enabling never stacks two pulses.
        OnDisable();
        _rt.localScale = _oScale;
        _tween = _rt.DOScale(_scale, _time).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDisable()
    {
        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }
    }
}
