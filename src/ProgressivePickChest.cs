using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A chest of a pick game, sitting on a board button. A click is offered to the game through
/// OnClick; the game then opens (hides) the chest. _prizeIndex is the panel its prize went to.
/// </summary>
public class ProgressivePickChest : MonoBehaviour
{
	public Transform _t;
	public Button _uGUIButton;
	public Animator _animator;
	public CanvasGroup _canvasGroup;
	public float _hideTime = 0.3f;

	[NonSerialized]
	public ParticleSystem _clickFxPrefab;

	[NonSerialized]
	public bool _clickedByUser;

	[NonSerialized]
	public int _prizeIndex = -1;

	/// <summary>
	/// Asked on each click; a handler returns true when it accepted the pick.
	/// </summary>
	public event Func<ProgressivePickChest, bool> OnClick;

	void Awake()
	{
		if (_t == null)
		{
			_t = transform;
		}
	}

	public void OnClickEvent()
	{
		if (OnClick == null)
		{
			return;
		}
		foreach (Func<ProgressivePickChest, bool> handler in OnClick.GetInvocationList())
		{
			if (handler(this))
			{
				return;
			}
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 1f;
		}
		if (_t == null)
		{
			_t = transform;
		}
		_t.localScale = Vector3.one;
	}

	public void SetForPicking()
	{
		if (_uGUIButton != null)
		{
			_uGUIButton.interactable = true;
		}
	}

	public void UnsetForPicking()
	{
		if (_uGUIButton != null)
		{
			_uGUIButton.interactable = false;
		}
	}

	/// <summary>
	/// Opens the chest: plays the click effect set for its prize and fades it away.
	/// </summary>
	public void Hide()
	{
		UnsetForPicking();
		if (_clickFxPrefab != null)
		{
			var fx = Instantiate(_clickFxPrefab, transform.parent, false);
			fx.transform.position = transform.position;
			fx.Play();
		}
		if (_animator != null)
		{
			_animator.SetTrigger("Open");
		}
		if (_canvasGroup != null)
		{
			_canvasGroup.DOFade(0f, _hideTime);
		}
		else
		{
			(_t != null ? _t : transform).DOScale(Vector3.zero, _hideTime);
		}
	}
}
