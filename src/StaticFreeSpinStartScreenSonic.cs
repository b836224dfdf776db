/*
 * Shows the free spins won as two texts that slide together, rumble and grow, then arc into the
 * spin button. Awake reads the counts and marks a retrigger with a "+" prefix. ShowCor moves
 * through the Phase values. Advance either skips the intro sequence to its end or, on a first
 * award, dismisses the waiting info panel. After the arc the spin button text becomes the total
 * and Hide runs.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class StaticFreeSpinStartScreenSonic : StaticFeatureStartScreen
{
	/// <summary>
	/// Set by ShowCor as it moves from delay, to intro, to waiting for a tap, to the exit arc.
	/// </summary>
	private enum Phase
	{
		Hidden,
		Mid,
		Wait,
		Out
	}

	private int _freeSpinsTotal;

	private bool _retrigger;

	[Header("Linked GameObjects")]
	[SerializeField]
	private TextBoxProxy _freeSpinsWonText;

	[SerializeField]
	private Transform _freeSpinsText;

	[SerializeField]
	private Transform _textsParent;

	[SerializeField]
	private CanvasGroup _infoPanel;

	[SerializeField]
	private RectTransform _background;

	[SerializeField]
	private Transform _fx;

	[SerializeField]
	private float _offScreenRight;

	[SerializeField]
	private float _offScreenLeft;

	[SerializeField]
	private float _yOffsetForArc;

	[SerializeField]
	private float _spinButtonYOffset;

	[SerializeField]
	private Vector3 _maxTextScale;

	[SerializeField]
	private Vector3 _smallTextScale;

	[SerializeField]
	private Vector3 _rumbleStrength;

	[SerializeField]
	private int _rumbleVibrato;

	[SerializeField]
	private float _slowMoDuration;

	[Header("Movement/Time config")]
	[SerializeField]
	private float _startDelay = 0.5f;

	[SerializeField]
	private float _textsMeetTime;

	[SerializeField]
	private Ease _textsMeetEase;

	[SerializeField]
	private float _arcTime;

	[SerializeField]
	private Ease _arcMoveEase;

	[SerializeField]
	private float _rumbleTime;

	private Phase _phase;

	/// <summary>
	/// Set by Advance and polled once per frame by ShowCor; cleared before each wait so an earlier
	/// tap does not count.
	/// </summary>
	private bool _advanceTrigger;

	private Sequence _animationSequence;

	private SlotMachine _sm;

	private void Awake()
	{
		_sm = SlotMachine.instance;
		SpinResultSummary currentSpinResultSummary = _sm._model._currentSpinResultSummary;
		_freeSpinsTotal = _sm._model._numFreeSpins;
		_freeSpinsWonText.text = currentSpinResultSummary._freeSpins.ToString();
		FCUtils.SafeSetStatus(_textsParent, status: false);
		_infoPanel.alpha = 0f;
		// Retrigger when the total differs from this spin's award (total 15, won 5 shows "+5") or
		// the model flags a retrigger on the final spin.
		if (_freeSpinsTotal != currentSpinResultSummary._freeSpins || _sm._model._retriggerOnFinalFreeSpin)
		{
			_freeSpinsWonText.text = "+" + _freeSpinsWonText.text;
			_retrigger = true;
		}
	}

	public override void Show(bool autoDestroy = false)
	{
		base.Show(autoDestroy);
		base.gameObject.SetActive(value: true);
		_shown = true;
		StartCoroutine(ShowCor());
	}

	public IEnumerator ShowCor()
	{
		_phase = Phase.Hidden;
		yield return new WaitForSeconds(_startDelay);
		_phase = Phase.Mid;
		FCUtils.SafeSetStatus(_textsParent, status: true);
		FCUtils.SafeSetStatus(_fx, status: true);
		if (_retrigger)
		{
			// Retrigger layout uses a fixed background position and size and centres the texts;
			// the info panel is never faded in.
			_background.anchoredPosition = new Vector2(0f, 20f);
			_background.sizeDelta = new Vector2(1500f, 321f);
			_textsParent.localPosition = _textsParent.localPosition.SetY(0f);
		}
		else
		{
			_infoPanel.DOFade(1f, 0.6f);
		}
		bool keepWaiting = true;
		// Both texts start at their off-screen X values and meet at the same time, then punch and
		// scale to _maxTextScale. Completion ends the first wait.
		_animationSequence = DOTween.Sequence().Append(_freeSpinsText.DOLocalMoveX(_offScreenRight, _textsMeetTime).From().SetEase(_textsMeetEase))
			.Join(_freeSpinsWonText.transform.DOLocalMoveX(_offScreenLeft, _textsMeetTime).From().SetEase(_textsMeetEase))
			.Append(_textsParent.DOPunchPosition(_rumbleStrength, _rumbleTime, _rumbleVibrato))
			.Append(_textsParent.transform.DOScale(_maxTextScale, _slowMoDuration))
			.OnComplete(delegate
			{
				keepWaiting = false;
			});
		_advanceTrigger = false;
		while (keepWaiting)
		{
			if (_advanceTrigger)
			{
				// An Advance during the intro jumps the sequence to its final state.
				_animationSequence.Complete();
				keepWaiting = false;
			}
			yield return null;
		}
		// Only a first award shows the info panel fully and waits for a second Advance.
		if (!_retrigger)
		{
			_phase = Phase.Wait;
			_infoPanel.alpha = 1f;
			_advanceTrigger = false;
			while (!_advanceTrigger)
			{
				yield return null;
			}
		}
		_phase = Phase.Out;
		Vector3 arcTarget = _sm._uiManagerSlotMachine._spinButton.transform.position + new Vector3(0f, _spinButtonYOffset, 0f);
		// The arc's control point sits halfway between the texts and the target, raised by
		// _yOffsetForArc. The CatmullRom path bends through it to a point _spinButtonYOffset above
		// the spin button.
		Vector3 arcMid = (arcTarget + _textsParent.position) / 2f + new Vector3(0f, _yOffsetForArc, 0f);
		Vector3[] path = new Vector3[2] { arcMid, arcTarget };
		_animationSequence = DOTween.Sequence().Append(_textsParent.DOPath(path, _arcTime, PathType.CatmullRom).SetEase(_arcMoveEase)
			.OnStart(delegate
			{
				if (_background != null)
				{
					_background.DOScaleY(0f, 0.1f).SetEase(Ease.InBack);
				}
				if (!_retrigger && _infoPanel != null)
				{
					_infoPanel.DOFade(0f, 0.1f);
				}
			}))
			.Join(_textsParent.DOScale(_smallTextScale, _arcTime));
		// Waits the sequence's full duration rather than using a completion callback.
		yield return new WaitForSeconds(_animationSequence.Duration());
		_sm._uiManagerSlotMachine.SetSpinButtonText(_freeSpinsTotal);
		Hide();
		_phase = Phase.Hidden;
	}

	public override void Hide()
	{
		base.Hide();
		FCUtils.SafeSetStatus(base.gameObject, status: false);
		_shown = false;
	}

	public void Advance()
	{
		_advanceTrigger = true;
	}
}
