using UnityEngine;

/// <summary>
/// Free-spins art for a symbol animation: while the machine shows free spins the static sprite
/// becomes _freeSpinsSprite, and it goes back afterwards.
/// </summary>
public class SymbolAnimationFreeSpinsSkin : MonoBehaviour
{
	public Sprite _freeSpinsSprite;

	private SymbolAnimation _animation;
	private Sprite _normalSprite;
	private bool _applied;

	public bool _active
	{
		get { return SlotMachine.instance != null && SlotMachine.instance._inFreeSpinModeVfx; }
	}

	void Awake()
	{
		_animation = GetComponent<SymbolAnimation>();
	}

	void Update()
	{
		if (_animation == null || _animation._staticAnimationSR == null || _freeSpinsSprite == null)
		{
			return;
		}
		bool active = _active;
		if (active == _applied)
		{
			return;
		}
		if (active)
		{
			_normalSprite = _animation._staticAnimationSR.sprite;
			_animation._staticAnimationSR.sprite = _freeSpinsSprite;
		}
		else
		{
			_animation._staticAnimationSR.sprite = _normalSprite;
		}
		_applied = active;
	}
}
