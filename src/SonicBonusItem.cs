using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A capsule of the Sonic bonus board. Clicking it asks the game to target it; a target marker
/// shows while Sonic is queued to hit it, and the capsule wobbles when another capsule is
/// clicked. Its sprite depends on the round and its place on the board.
/// </summary>
public class SonicBonusItem : MonoBehaviour
{
	public Transform _spriteT;
	public SpriteRenderer _sprite;
	public Sprite[] _roundSprites;
	public GameObject _target;
	public float _wobbleTime = 0.2f;

	public int _idx { get; private set; }

	private Action<SonicBonusItem> _onClick;

	public void SetOnClick(Action<SonicBonusItem> onClick)
	{
		_onClick = onClick;
	}

	/// <summary>
	/// Picks the capsule sprite of the round (the last one repeats) and remembers the capsule's
	/// place on the board.
	/// </summary>
	public void SetSpriteForRound(int round, int index)
	{
		_idx = index;
		if (_sprite != null && _roundSprites != null && _roundSprites.Length > 0)
		{
			_sprite.sprite = _roundSprites[Mathf.Clamp(round, 0, _roundSprites.Length - 1)];
		}
		SetTargetVisible(false);
	}

	public void SetTargetVisible(bool visible)
	{
		if (_target != null)
		{
			_target.SetActive(visible);
		}
	}

	public void OnOtherCapsuleClicked()
	{
		var t = _spriteT != null ? _spriteT : transform;
		t.DOKill(true);
		t.DOPunchScale(Vector3.one * 0.1f, _wobbleTime, 1, 0f);
	}

	void OnMouseUpAsButton()
	{
		if (_onClick != null)
		{
			_onClick(this);
		}
	}
}
