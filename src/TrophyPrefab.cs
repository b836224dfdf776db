/*
 * Shows one trophy tile: its name, the owned/required card count, the completed or incomplete
 * object sets, and trophy art downloaded behind a loading spinner. SetTrophy fills the tile in.
 * PrepareCountRootAnimation and then ShowCountRootAnimation move the count display under a
 * follower, fade and scale it in, and then show a vfx that is created once and reused. Clicks
 * report the trophy and its display index through _onTrophyClick.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class TrophyPrefab : MonoBehaviour
{
	[Header("UI")]
	public Button _button;
	public RawImage _trophyImage;
	public GameObject _loadingSpinner;

	public GameObject[] _completedObjects;
	public GameObject[] _incompletedObjects;

	public CanvasGroup _countRoot;

	public Transform _countPosition;
	public Transform _vfxRoot;
	public GameObject _buttonRoot;

	[Header("Texts")]
	public GameObject _nameRoot;
	public TextBoxProxy _nameText;
	public TextBoxProxy _completedCountText;
	public TextBoxProxy _incompletedCountText;
	
	[Header("AnimationTuning")]
	public float _countRootScale;
	public float _countRootAnimTime;

	[Header("Vfx")]
	public Transform _vfx;

	public Action<Trophy, int> _onTrophyClick;

	private FCQuadSpriteDownload _trophyImageDownload;
	private Trophy _trophy;
	private GameObject _existingVfx;
	private int _displayIndex;

	/// <summary>
	/// Uses a child FCQuadSpriteDownload if there is one; otherwise it adds one bound to
	/// _trophyImage at native size.
	/// </summary>
	void Awake()
	{
		_trophyImageDownload = GetComponentInChildren<FCQuadSpriteDownload>();
		if (_trophyImageDownload == null)
		{
			_trophyImageDownload = gameObject.AddComponent<FCQuadSpriteDownload> ();
			_trophyImageDownload._image = _trophyImage;
			_trophyImageDownload._useNativeSize = true;
		}

		_loadingSpinner.SetActive(true);
	}

	public void SetTrophy(Trophy trophy, bool collected, int cardsOwned, int displayIndex = 0, bool isButton = false, bool showName = true)
	{
		_trophy = trophy;
		_displayIndex = displayIndex;

		if (showName)
		{
			_nameRoot.SetActive(true);
			_nameText.text = trophy._trophyName;
		}
		else
		{
			_nameRoot.SetActive(false);
		}
		
		SetCollectedStatus(collected, cardsOwned);

		_button.interactable = isButton;
		_buttonRoot.gameObject.SetActive(isButton);
		// The handler reads _trophy when the load finishes, so it uses the most recently set
		// trophy. A zero _artPosition leaves the image where the layout placed it.
		_trophyImageDownload.OnLoad += () =>
		{
			_loadingSpinner.SetActive(false);
			_trophyImage.gameObject.SetActive(true);
			if (_trophy._artPosition != Vector2.zero)
			{
				_trophyImage.rectTransform.anchoredPosition = _trophy._artPosition;
			}
		};
		_trophyImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(trophy.FullFileName, DownloadRequestSource.CollectibleCards);

		// Hides the vfx left from an earlier animation when the tile is reused.
		if (_existingVfx != null)
		{
			_existingVfx.SetActive(false);
		}	
	}

	/// <summary>
	/// Only the count text that matches the state is updated; for example, 3 owned of 5 required
	/// shows "3/5".
	/// </summary>
	private void SetCollectedStatus(bool collected, int cardsOwned)
	{
		TextBoxProxy countText = collected ? _completedCountText : _incompletedCountText;
		countText.text = cardsOwned + "/" + _trophy._requiredCards.Count;
		if (collected)
		{
			for (int i = 0, iLen = _completedObjects.Length; i < iLen; i++)
			{
				_completedObjects[i].SetActive(true);
			}

			for (int i = 0, iLen = _incompletedObjects.Length; i < iLen; i++)
			{
				_incompletedObjects[i].SetActive(false);
			}
		}
		else
		{
			for (int i = 0, iLen = _completedObjects.Length; i < iLen; i++)
			{
				_completedObjects[i].SetActive(false);
			}

			for (int i = 0, iLen = _incompletedObjects.Length; i < iLen; i++)
			{
				_incompletedObjects[i].SetActive(true);
			}
		}
	}

	public void UpdateCollectedStatus()
	{
		SetCollectedStatus(CardManagerModel.IsTrophyCompleted(_trophy._number), CardManagerModel.GetTrophyProgress(_trophy));
	}

	/// <summary>
	/// Must run before ShowCountRootAnimation. It hides the count root, reparents it under the
	/// follower while keeping its local values, centres it, and points the follower at
	/// _countPosition.
	/// </summary>
	public void PrepareCountRootAnimation(FollowPosition newParent)
	{
		_countRoot.alpha = 0;
		_countRoot.transform.localScale = new Vector3(_countRootScale, _countRootScale, _countRootScale);
		_countRoot.transform.SetParent(newParent.transform, false);
		_countRoot.transform.localPosition = Vector3.zero;
		newParent._posToFollow = _countPosition;
	}

	/// <summary>
	/// Fades and scales the count root to 1 over _countRootAnimTime. The vfx is instantiated only
	/// the first time and reactivated on later runs.
	/// </summary>
	public void ShowCountRootAnimation()
	{
		_countRoot.DOFade(1, _countRootAnimTime);
		_countRoot.transform.DOScale(1, _countRootAnimTime).SetEase(DG.Tweening.Ease.InCirc).OnComplete(() => 
			{
				if (_existingVfx != null)
				{
					_existingVfx.SetActive(true);
				}
				else
				{
					var vfx = FCUtils.InstantiateAsChild(_vfx, _vfxRoot, true);
					_existingVfx = vfx.gameObject;
				}
			});
	}

	public void TrophyClicked()
	{
		if (_onTrophyClick != null)
		{
			_onTrophyClick(_trophy, _displayIndex);
		}
	}
}
