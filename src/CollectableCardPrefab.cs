using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One trophy card on screen: its downloaded art, name and star count, a copy count when more
/// than one is held, a "new" tag, and a greyed look for cards not owned.
/// </summary>
public class CollectableCardPrefab : MonoBehaviour
{
	public Animator _animator;
	public CanvasGroup _canvasGroup;
	public Transform _t;
	public RawImage _cardImage;
	public TextBoxProxy _nameText;
	public TextBoxProxy _countText;
	public GameObject[] _stars;
	public GameObject _newTag;

	private FCQuadSpriteDownload _download;
	private CollectableCard _card;

	void Awake()
	{
		if (_t == null)
		{
			_t = transform;
		}
	}

	public void Set(CollectableCard card, int count, bool owned, bool isNew)
	{
		_card = card;
		if (_t == null)
		{
			_t = transform;
		}

		TextBoxProxy.SafeSetText(_nameText, card._name);
		if (_countText != null)
		{
			_countText.gameObject.SetActive(count > 1);
			_countText.text = "x" + count;
		}
		if (_stars != null)
		{
			for (int i = 0; i < _stars.Length; i++)
			{
				if (_stars[i] != null)
				{
					_stars[i].SetActive(i < card._stars);
				}
			}
		}
		if (_newTag != null)
		{
			_newTag.SetActive(isNew);
		}

		if (_cardImage != null)
		{
			_cardImage.color = owned ? Color.white : Color.grey;
			if (_download == null)
			{
				_download = _cardImage.GetComponent<FCQuadSpriteDownload>();
				if (_download == null)
				{
					_download = _cardImage.gameObject.AddComponent<FCQuadSpriteDownload>();
					_download._image = _cardImage;
				}
			}
			_download.DownloadAndReplaceInternalTextureCacheToDisk(card.FullFileName, DownloadRequestSource.CollectibleCards);
		}
	}
}
