using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tile of the recycle screen for one card with spare copies. Each press of its button moves
/// one spare copy to the pending pile and reports the card's stars; ConsumeCards then takes the
/// pending copies out of the collection.
/// </summary>
public class CardRecyclePrefab : MonoBehaviour
{
	public CollectableCardPrefab _cardView;
	public TextBoxProxy _countText;
	public TextBoxProxy _pendingText;
	public Button _addButton;

	private CollectableCard _card;
	private int _available;
	private int _pending;
	private Action<int> _onAdd;

	/// <summary>
	/// onAdd gets the stars of each copy added; a null onAdd keeps the one given before.
	/// </summary>
	public void Init(CollectableCard card, int spareCount, Action<int> onAdd)
	{
		_card = card;
		_available = spareCount;
		_pending = 0;
		if (onAdd != null)
		{
			_onAdd = onAdd;
		}
		if (_cardView != null)
		{
			_cardView.Set(card, spareCount + 1, true, false);
		}
		UpdateTexts();
	}

	public void AddOne()
	{
		if (_available <= 0)
		{
			return;
		}
		_available--;
		_pending++;
		if (_onAdd != null)
		{
			_onAdd(_card._stars);
		}
		UpdateTexts();
	}

	public void AddAll()
	{
		while (_available > 0)
		{
			AddOne();
		}
	}

	/// <summary>
	/// Takes the pending copies out of the player's collection; a tile with no spares left hides.
	/// </summary>
	public void ConsumeCards()
	{
		if (_card == null || _pending == 0)
		{
			return;
		}
		var collected = DataPersister.instance._data._collectedCards;
		int owned;
		if (collected.TryGetValue(_card._number, out owned))
		{
			collected[_card._number] = Mathf.Max(1, owned - _pending);
		}
		_pending = 0;
		UpdateTexts();
		if (_available == 0)
		{
			gameObject.SetActive(false);
		}
	}

	private void UpdateTexts()
	{
		TextBoxProxy.SafeSetText(_countText, _available.ToString());
		TextBoxProxy.SafeSetText(_pendingText, _pending > 0 ? "+" + _pending : string.Empty);
		if (_addButton != null)
		{
			_addButton.interactable = _available > 0;
		}
	}
}
