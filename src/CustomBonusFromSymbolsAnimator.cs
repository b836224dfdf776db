/*
 * Moves one copy of a collected symbol to a target and then destroys itself. SetAnimationValues
 * supplies the target, time, delay, source symbol and text, and Start then picks the transform to
 * move and begins the tween. With _flyAnim set and a skeleton assigned, the move starts on the
 * skeleton's animation events; otherwise it starts at once. ShowSymbol makes the original reel
 * symbol visible again, and a spin start does this early while hiding the non-flying objects.
 */
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;
using Spine;

public class CustomBonusFromSymbolsAnimator : MonoBehaviour
{
	[SerializeField]
	private bool _flyAnim = true;
	[SerializeField]
	private SkeletonAnimation _anim;
	[SerializeField]
	private TextBoxProxy _text;
	[SerializeField]
	private GameObject _flyingObject;
	[SerializeField]
	private GameObject _nonFlyingObjects;

	private Transform _t;
	private Vector3 _finalPos;
	private float _animTime;
	private float _delay;
	private ReelSymbol2D _symbol;
	
	private const SymbolValue _flyingSymbol = SymbolValue.Low1;
	
	private void Awake()
	{
		SlotMachine.instance.OnSpinStart += OnSpinStart;
	}
	
	private void Start()
	{
		if(_flyAnim)
		{
			if (_anim != null)
			{
				_t = _anim.transform;
				Spine.AnimationState animationState = _anim.state;
				// Runs for every event the skeleton raises, each time showing the symbol and
				// starting another move.
				animationState.Event += delegate (Spine.AnimationState animState, int trackIndex, Spine.Event e) {
					ShowSymbol();
					Animate();
				};
			}
			else
			{
				_t = transform;
				ShowSymbol();
				Animate();
			}
		}
		else
		{
			_t = _flyingObject.transform;
			ShowSymbol();
			Animate();
		}
	}

	private void OnDestroy()
	{
		SlotMachine.instance.OnSpinStart -= OnSpinStart;
	}

	private void OnSpinStart()
	{
		_nonFlyingObjects.SetActive(false);
		ShowSymbol();
		// Cleared after showing, so later ShowSymbol calls leave the reel symbol alone.
		_symbol = null;
		
		// Unsubscribes itself after the first spin start; the later removal in OnDestroy then has
		// nothing to remove.
		SlotMachine.instance.OnSpinStart -= OnSpinStart;
	}

	private void ShowSymbol()
	{
		if (_symbol != null)
		{
			// Any other value is logged as a view/model mismatch, but the symbol is still shown.
			if (_symbol._SymbolValue == _flyingSymbol)
			{
				_symbol._symbolAnimation.MakeStaticSpecial();
				_symbol.ShowSymbol();
			}
			else
			{
				FC.Debug.LogErrorFormat("View not synced with model. Value = {0}, expected = {1}", _symbol._SymbolValue, _flyingSymbol);
				_symbol.ShowSymbol();
			}
		}
	}
	
	/// <summary>
	/// Must run before Start, because Start reads these values when it begins the move.
	/// </summary>
	public void SetAnimationValues(Vector3 finalPos, float animTime, ReelSymbol symbol, string coinsText, float delay)
	{
		_finalPos = finalPos;
		_animTime = animTime;
		_delay = delay;
		_symbol = (ReelSymbol2D)symbol;
		
		TextBoxProxy.SafeSetText(_text, coinsText);
	}
	
	private void Animate()
	{
		_t.DOMove(_finalPos, _animTime).SetDelay(_delay).OnComplete(delegate
			{
				Destroy(gameObject);
			}
		);
	}
}
