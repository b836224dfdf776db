/*
 * Paged tutorial window in which arrows and swipes step between panels, with one page dot per
 * panel. On show it fills the example cards from _cardNums and returns to the first page. When it
 * is hidden with _giveCards set, it opens the level-up card grant window.
 */
using UnityEngine;
using DG.Tweening;

public class TrophyCardTutorialWindow : WindowV2
{
	public GameObject _leftArrow;
	public GameObject _rightArrow;
	public GameObject[] _pageDots;
	public SwipeListener _swipeListener;

	public GameObject[] _panels;
    public CollectableCardPrefab[] _cards;
    public int[] _cardNums;

    [HideInInspector]
	public bool _onTop;
	[HideInInspector]
	public bool _giveCards;

	private int _currentPage;

	void Awake()
	{
		if (_swipeListener != null)
		{
			_swipeListener.OnSwipe += OnSwipe;
		}
	}

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow ();

        var allCards = CardManagerModel.AllCards;
        // _cardNums is read in parallel with _cards, so it needs at least as many entries.
        for (int i = 0, iLen = _cards.Length; i < iLen; i++)
        {
            _cards[i].Set(allCards[_cardNums[i]], 0, true, false);
        }

        _currentPage = 0;
		ShowPage(_currentPage);
	}

	public void ShowNextPage()
	{
		ShowPage(_currentPage + 1);
	}

	public void ShowLastPage()
	{
		ShowPage(_currentPage - 1);
	}

	/// <summary>
	/// A left swipe moves forward and a right swipe moves back.
	/// </summary>
	private void OnSwipe(SwipeListener.Direction direction)
	{
		if (direction == SwipeListener.Direction.Left)
		{
			ShowNextPage();
		}
		else if (direction == SwipeListener.Direction.Right)
		{
			ShowLastPage();
		}
	}
		
	/// <summary>
	/// Out-of-range pages are ignored, so Next on the last page does nothing. _pageDots is indexed
	/// per panel and needs at least _panels.Length entries. The left arrow is hidden on the first
	/// page and the right arrow on the last.
	/// </summary>
	private void ShowPage(int pageNumber)
	{
		if (pageNumber >= 0 && pageNumber < _panels.Length)
		{
			for (int i = 0, iLen = _panels.Length; i < iLen; i++)
			{
				_panels[i].SetActive(i == pageNumber);
				_pageDots[i].SetActive(i == pageNumber);
			}

			bool showLeftArrow = false;
			bool showRightArrow = false;

			if (pageNumber > 0)
			{
				showLeftArrow = true;
			}

			if (pageNumber < (_panels.Length - 1))
			{
				showRightArrow = true;
			}

			_leftArrow.SetActive(showLeftArrow);
			_rightArrow.SetActive(showRightArrow);

			_currentPage = pageNumber;
		}
	}

	protected override void OnAfterHide ()
	{
		base.OnAfterHide ();

		if (_giveCards)
		{
			UiManager.instance.ShowTrophyCardGrantWindow (TrophyCardGrantWindow.GrantType.LevelUp, false, true);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (_onTop)
		{
			UiManager.instance.RestoreBlackLayerOrder();
		}
	}
}
