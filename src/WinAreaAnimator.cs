using DG.Tweening;
using UnityEngine;

/// <summary>
/// Pulses the win area while a win is shown (from the moment the payline results show until the
/// next spin starts); StopInstant ends the pulse at once and restores the area.
/// </summary>
public class WinAreaAnimator : MonoBehaviour
{
	public Transform _target;
	public float _pulseScale = 1.1f;
	public float _pulseTime = 0.4f;

	private Vector3 _scale = Vector3.one;
	private Tweener _tween;
	private SlotMachine _slotMachine;

	private Transform _t
	{
		get { return _target != null ? _target : transform; }
	}

	void Start()
	{
		_scale = _t.localScale;
		_slotMachine = SlotMachine.instance;
		if (_slotMachine != null)
		{
			_slotMachine.OnShowPaylineResults += Play;
			_slotMachine.OnSpinStart += StopInstant;
		}
	}

	void OnDestroy()
	{
		if (_slotMachine != null)
		{
			_slotMachine.OnShowPaylineResults -= Play;
			_slotMachine.OnSpinStart -= StopInstant;
		}
	}

	private void Play()
	{
		StopInstant();
		_tween = _t.DOScale(_scale * _pulseScale, _pulseTime).SetLoops(-1, LoopType.Yoyo);
	}

	public void StopInstant()
	{
		if (_tween != null)
		{
			_tween.Kill();
			_tween = null;
		}
		_t.localScale = _scale;
	}
}
