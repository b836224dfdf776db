using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card of the old collection on screen: front picture and back, flipped by turning the card
/// edge-on and swapping faces halfway.
/// </summary>
public class CardView : MonoBehaviour
{
	public Image _front;
	public GameObject _back;
	public TextBoxProxy _levelText;
	public TextBoxProxy _countText;
	public TextBoxProxy _winningsText;
	public FCSoundClip _flipSound;

	private CollectableCardOLD _card;
	private bool _faceUp;

	public void Init(CollectableCardOLD card, bool faceUp)
	{
		_card = card;
		SetFaceUp(faceUp);
		card.RequestFrontSprite(sprite =>
		{
			if (this != null && _front != null && sprite != null)
			{
				_front.sprite = sprite;
			}
		});
	}

	public CollectableCardOLD GetCard()
	{
		return _card;
	}

	public void SetFrontColor(Color color)
	{
		if (_front != null)
		{
			_front.color = color;
		}
	}

	/// <summary>
	/// Shows level and copies owned, as the collection overlay lists them.
	/// </summary>
	public void FillForCollection()
	{
		int level = _card.GetLevel();
		TextBoxProxy.SafeSetText(_levelText, level > 0 ? "LEVEL " + level : "LOCKED");
		TextBoxProxy.SafeSetText(_countText, "x" + _card.GetCount());
		SetFrontColor(level > 0 ? Color.white : Color.grey);
		SetFaceUp(true);
	}

	/// <summary>
	/// Turns the card over to faceUp in duration seconds; silent flips play no sound.
	/// </summary>
	public void Flip(bool faceUp, float duration, bool silent)
	{
		if (!silent && _flipSound != null)
		{
			AudioPlayer.instance.PlaySoundEffect(_flipSound);
		}
		TextBoxProxy.SafeSetText(_winningsText, _card.GetWinnings().ToString("N0"));
		transform.DOKill();
		float half = duration / 2f;
		transform.DOScaleX(0f, half).OnComplete(() =>
		{
			SetFaceUp(faceUp);
			transform.DOScaleX(1f, half);
		});
	}

	private void SetFaceUp(bool faceUp)
	{
		_faceUp = faceUp;
		if (_front != null)
		{
			_front.gameObject.SetActive(_faceUp);
		}
		if (_back != null)
		{
			_back.SetActive(!_faceUp);
		}
	}
}
