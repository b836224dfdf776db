/*
 * Lets the player trade duplicate collected cards for stars that fill a star chest bar. On show it
 * builds one CardRecyclePrefab per card owned more than once. Those prefabs report selections
 * through AddCardCount, which only moves stars from the available total to the pending
 * _addedCardTotal. AddButtonPressed commits the pending stars to the saved _recycleStarCount. Once
 * the threshold is reached it instead runs a coroutine that grants chests and blocks hiding until
 * it finishes. In both cases it then tells every prefab to ConsumeCards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class TrophyCardRecycleScreen : WindowV2
{
	[Header("Linked Prefabs")]
	public Transform _cardRecyclePrefab;
	
	[Header("UI")]
	public Transform _cardGrid;
	public TextBoxProxy _starCountText;
	public ProgressBarControl _progressBar;
	public TextBoxProxy _progressBarText;
	public string _textPrefix;
	public Button _addButton;
	public Button _addAllButton;

	public Transform _toolTip;
	public GameObject _noDupsText;

	[Header("Anim Config")]
	public float _fullBarAnimWait;
	public float _barResetWait;

	[HideInInspector]
	public bool _onTop;
	
	private int _addedCardTotal;
	private int _availableStarTotal;

	private PersistedData _data;
	private System.Action _onAddButtonPressed;
	private bool _givingChest;

	private Dictionary<int, CardRecyclePrefab> _recyclePrefabs;

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow ();
		_data = DataPersister.instance._data;

		// Each show starts with an empty map, so UpdateCards instantiates fresh prefabs.
		_recyclePrefabs = new Dictionary<int, CardRecyclePrefab>();
		SetUpWindow();
	}

	/// <summary>
	/// When no stars are available, Add All is disabled and the no-duplicates text is shown. Add
	/// stays disabled until something is selected.
	/// </summary>
	private void SetUpWindow()
	{
		UpdateCards();

		_addAllButton.interactable = true;
		if (_availableStarTotal == 0)
		{
			_noDupsText.SetActive(true);
			_addAllButton.interactable = false;
		}

		_addButton.interactable = false;
		UpdateTextsAndProgress(_data._recycleStarCount, true);
	}	

	/// <summary>
	/// One copy of each card is kept, so only the extras count: 4 copies of a 3-star card give
	/// count 3 and 9 available stars. Keys of _collectedCards are parsed as card numbers. New
	/// prefabs get AddCardCount as their callback and are subscribed to the add event. Prefabs that
	/// already exist, for example after a chest grant, are re-initialised with a null callback.
	/// </summary>
	private void UpdateCards()
	{
		var collectedCards = _data._collectedCards;
		_availableStarTotal = 0;
		foreach (var kv in collectedCards)
		{
			int cardNumber = int.Parse(kv.Key);
			if (kv.Value > 1)
			{
				var card = CardManagerModel.AllCards[cardNumber];
				CardRecyclePrefab recyclePrefab = null;

				int count = kv.Value - 1;
				if (!_recyclePrefabs.TryGetValue(cardNumber, out recyclePrefab))
				{
					var card_t = FCUtils.InstantiateAsChild(_cardRecyclePrefab, _cardGrid, true);
					recyclePrefab = card_t.GetComponent<CardRecyclePrefab>();
					_onAddButtonPressed += recyclePrefab.ConsumeCards;
					_recyclePrefabs.Add(cardNumber, recyclePrefab);

					recyclePrefab.Init(card, count, AddCardCount);
				}
				else
				{
					recyclePrefab.gameObject.SetActive(true);
					recyclePrefab.Init(card, count, null);
				}

				_availableStarTotal += count * card._stars;
			}
		}
		
	}

	/// <summary>
	/// Blocks closing the window while chest rewards are being handed out.
	/// </summary>
	protected override bool CanHide()
	{
		return !_givingChest;
	}

	/// <summary>
	/// The bar's total is clamped to the chest threshold: with 100 needed and 130 stars it shows
	/// 100/100 and a full bar.
	/// </summary>
	private void UpdateTextsAndProgress(int starTotal, bool immediate)
	{
		_starCountText.text = _textPrefix + _availableStarTotal.ToString();
		if (starTotal > CardManagerModel.StarChestStarsNeeded)
		{
			starTotal = CardManagerModel.StarChestStarsNeeded;
		}
		_progressBarText.text = _textPrefix + starTotal.ToString() + "/" + CardManagerModel.StarChestStarsNeeded;
		_progressBar.SetValue((float)starTotal / (float)CardManagerModel.StarChestStarsNeeded, immediate);
	}

	/// <summary>
	/// When the threshold is reached, saving is left to the coroutine, which subtracts the chests
	/// first. Below the threshold the pending stars are added straight to the saved count.
	/// _givingChest is set before the coroutine starts, so CanHide refuses at once. The pending
	/// total is reset before the prefabs consume their cards.
	/// </summary>
	public void AddButtonPressed()
	{
		_addButton.interactable = false;
		int starTotal = _data._recycleStarCount + _addedCardTotal;
		
		if (starTotal >= CardManagerModel.StarChestStarsNeeded)
		{
			_givingChest = true;
			StartCoroutine(IncreaseProgressBarAndGiveChestCor(starTotal));
		}
		else
		{
			_data._recycleStarCount += _addedCardTotal;
			UpdateTextsAndProgress(_data._recycleStarCount, false);
		}

		_addedCardTotal = 0;

		if (_onAddButtonPressed != null)
		{
			_onAddButtonPressed();
		}
	}

	/// <summary>
	/// Each prefab selects all of its extras, then the normal add path commits them.
	/// </summary>
	public void AddAllButtonPressed()
	{
		foreach (var kv in _recyclePrefabs)
		{
			kv.Value.AddAll();
		}

		AddButtonPressed();
	}

	/// <summary>
	/// One chest is granted per full threshold: 250 stars with 100 needed gives two chests and 50
	/// left over. While the season is open or was just completed, each chest gives two random card
	/// draws; otherwise it gives coins, which are summed for the grant window. All rewards are
	/// granted before the wait, and afterwards the window is rebuilt from the new card counts.
	/// </summary>
	private IEnumerator IncreaseProgressBarAndGiveChestCor(int starTotal)
	{
		int chestTotal = 0;
		double coinTotal = 0;
		while (starTotal >= CardManagerModel.StarChestStarsNeeded)
		{
			starTotal -= CardManagerModel.StarChestStarsNeeded;
			chestTotal++;

			if (!CardManagerModel.IsSeasonComplete || CardManagerModel._justCompletedSeason)
			{
				CardManagerModel.GetRandomCards(CardManagerModel.StarChestCardsRecieved, CardManagerModel.StarChestDropTable, false);
				CardManagerModel.GetRandomCards(CardManagerModel.StarChestSecondCardsRecieved, CardManagerModel.StarChestSecondDropTable, false);
			}
			else
			{
				coinTotal += CardManagerModel.StarChestCoins;
				Brain.instance._credits.AddCredits(CardManagerModel.StarChestCoins, true, CreditBalanceModel.Giver.SlotMachineWin, 0, false);
			}

			CardManagerModel.UpdateStarChestsOpened(1);
		}

		_data._recycleStarCount = starTotal;
		UpdateTextsAndProgress(_data._recycleStarCount, false);
		yield return new WaitForSeconds(_fullBarAnimWait);
		UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.StarChest, true, false, coinTotal);
		
		SetUpWindow();
		_givingChest = false;
	}

	/// <summary>
	/// count is treated as stars here: it moves from the available total to the pending total, and
	/// the bar previews saved plus pending stars.
	/// </summary>
	public void AddCardCount(int count)
	{
		_addedCardTotal += count;
		_availableStarTotal -= count;
		_addButton.interactable = _addedCardTotal > 0;

		UpdateTextsAndProgress(_addedCardTotal + _data._recycleStarCount, false);		
	}

	/// <summary>
	/// Restores the black layer order if this window was shown on top, and refreshes the trophy
	/// window's star text and status.
	/// </summary>
	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		if (_onTop)
		{
			UiManager.instance.RestoreBlackLayerOrder();
		}

		if (CollectableCardTrophyWindow.instance != null)
		{
			CollectableCardTrophyWindow.instance.UpdateStarText();
			CollectableCardTrophyWindow.instance.UpdateTrophyStatus();
		}
	}

	public void ToggleTooltip()
	{
		if (_toolTip != null)
		{
			if (_toolTip.gameObject.activeSelf)
			{
				Tooltip_OnClick();
			}
			else
			{
				ShowTooltip();
			}
		}
	}

	/// <summary>
	/// Killing tweens with this id first stops a running hide from deactivating the tooltip after
	/// it reappears. The tooltip then scales from 0 to 1 over 0.3 seconds.
	/// </summary>
	private void ShowTooltip()
	{
		if (_toolTip != null)
		{
			DOTween.Kill(_toolTip.GetInstanceID());
			_toolTip.gameObject.SetActive(true);
			_toolTip.localScale = Vector3.zero;
			_toolTip.DOScale(1, 0.3f).SetId(_toolTip.GetInstanceID());
		}
	}

	/// <summary>
	/// Hides the tooltip by scaling it from 1 to 0 and deactivating it when the tween completes.
	/// </summary>
	public void Tooltip_OnClick()
	{
		if (_toolTip != null)
		{
			DOTween.Kill(_toolTip.GetInstanceID());
			_toolTip.gameObject.SetActive(true);
			_toolTip.localScale = Vector3.one;
			_toolTip.DOScale(0, 0.3f).SetId(_toolTip.GetInstanceID()).OnComplete(() => _toolTip.gameObject.SetActive(false));
		}
	}
}
