using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize panel of the clue bonus game: its prize amount and a row of clue slots that fill as
/// clues for it are found; the panel whose slots are all filled wins.
/// </summary>
public class ClueBonusGamePanel : MonoBehaviour
{
	public TextBoxProxy _text;
	public Transform _bumpPos;
	public Image _background;
	public Image _clueSlotPrefab;
	public Transform _clueSlotsRoot;
	public Color _emptySlotColor = new Color(1f, 1f, 1f, 0.25f);
	public Color _darkenColor = new Color(0.4f, 0.4f, 0.4f, 1f);
	public float _countUpTime = 0.5f;

	private readonly List<Image> _slots = new List<Image>();
	private Color _fillColor = Color.white;
	private int _revealed;
	private double _amount;

	/// <summary>
	/// Sets the panel's look and builds numToComplete empty clue slots.
	/// </summary>
	public void Fill(Sprite sprite, Color color, int numToComplete)
	{
		_fillColor = color;
		_revealed = 0;
		if (_background != null && sprite != null)
		{
			_background.sprite = sprite;
		}
		for (int i = 0; i < _slots.Count; i++)
		{
			if (_slots[i] != null)
			{
				Destroy(_slots[i].gameObject);
			}
		}
		_slots.Clear();
		if (_clueSlotPrefab == null)
		{
			return;
		}
		var root = _clueSlotsRoot != null ? _clueSlotsRoot : transform;
		for (int i = 0; i < numToComplete; i++)
		{
			var slot = Instantiate(_clueSlotPrefab, root, false);
			slot.gameObject.SetActive(true);
			slot.color = _emptySlotColor;
			_slots.Add(slot);
		}
	}

	/// <summary>
	/// Shows the amount; with animate it counts up from the shown amount over time seconds (the
	/// panel's default when none is given).
	/// </summary>
	public void SetPrizeAmount(double amount, bool animate = false, float time = -1f)
	{
		double from = _amount;
		_amount = amount;
		if (!animate)
		{
			ShowAmount(amount);
			return;
		}
		float duration = time >= 0f ? time : _countUpTime;
		string id = "cluePanel" + GetInstanceID();
		DOTween.Kill(id);
		DOTween.To(() => 0f, t => ShowAmount(from + (amount - from) * t), 1f, duration).SetId(id);
		transform.DOPunchScale(Vector3.one * 0.1f, duration, 1, 0f);
	}

	public void SetPrizeMultiplier(double multiplier)
	{
		TextBoxProxy.SafeSetText(_text, "x" + multiplier.ToString("0.##"));
	}

	private void ShowAmount(double amount)
	{
		TextBoxProxy.SafeSetText(_text, HelperMethods.ConvertToShortNumberNotation3(amount));
	}

	/// <summary>
	/// Moves the amount text under another transform (a top bar slot), keeping its place.
	/// </summary>
	public void ReparentTextTo(Transform parent)
	{
		if (_text == null || parent == null)
		{
			return;
		}
		_text.transform.SetParent(parent, false);
		_text.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Where the next clue lands; the slot lights up once the clue arrives, after time seconds.
	/// </summary>
	public Vector3 RevealNext(float time)
	{
		if (_slots.Count == 0)
		{
			return transform.position;
		}
		var slot = _slots[Mathf.Min(_revealed, _slots.Count - 1)];
		_revealed++;
		slot.DOColor(_fillColor, 0.2f).SetDelay(time);
		slot.transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 1, 0f).SetDelay(time);
		return slot.transform.position;
	}

	public void DarkenPremadePanel(float delay)
	{
		if (_background != null)
		{
			_background.DOColor(_darkenColor, 0.3f).SetDelay(delay);
		}
		for (int i = 0; i < _slots.Count; i++)
		{
			_slots[i].DOColor(_darkenColor, 0.3f).SetDelay(delay);
		}
	}

	public void AnimateWin(ParticleSystem winVfx)
	{
		if (winVfx != null)
		{
			var vfx = Instantiate(winVfx, transform, false);
			vfx.transform.localPosition = Vector3.zero;
			vfx.Play();
		}
		transform.DOPunchScale(Vector3.one * 0.2f, 0.5f, 2, 0f);
	}
}
