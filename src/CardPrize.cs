using UnityEngine;

/// <summary>
/// A card won from a chest: it shows the card face up with the number of copies, and adds the
/// copies to the card's pending count, which joins the collection on the next ApplyPendingCards.
/// </summary>
public class CardPrize : MonoBehaviour
{
	public TextBoxProxy _countText;

	public void Init(Transform parent, CollectableCardOLD card, int count)
	{
		transform.SetParent(parent, false);
		card.CreateInstance(transform, true);
		TextBoxProxy.SafeSetText(_countText, "x" + count);
		card.AddPendingCards(count);
	}
}
