/*
 * Steps a horizontal ScrollRect between evenly spaced normalized stops, using next and previous
 * buttons, and stays in sync after the user drags. Init counts the grid's children and builds the
 * stop table, either in Awake or lazily on first use. NextPage and PrevPage read the nearest stop
 * from the real scroll position, pick a target, and animate toward it in a coroutine.
 * UpdatePageButtons then enables or disables the buttons from the current stop.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectPager : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
	public ScrollRect _scrollRect = null;

	public int _itemsPerPageNorm = 0;
	public int _itemsPerPageTablet = 0;
	public float _pageScrollDuration = 0;
	public Button _nextButton = null;
	public Button _prevButton = null;
	public bool _scrollPerItem = false;

	RectTransform _scrollContent = null;
	GridLayoutGroup _grid = null;
	
	public bool _initOnAwake = true;

	int _contents = 0;
	int _itemsPerPage = 0;
	int _numPages = 0;
	int _curPage = 0;
	float[] _pagePos = null;
	bool _initialized = false;

	void Awake() {
		if(_initOnAwake) { Init(); }
		if(_prevButton != null) { _prevButton.onClick.AddListener(PrevPage);	}
		if(_nextButton != null) { _nextButton.onClick.AddListener(NextPage); }
		
		UpdatePageButtons();
	}

	void Init() {
		// _widescreen chooses the Norm count; otherwise the Tablet count is used.
		_itemsPerPage = Brain._widescreen ? _itemsPerPageNorm : _itemsPerPageTablet;

		_scrollContent = _scrollRect.content;
		_grid = _scrollContent.gameObject.GetComponent<GridLayoutGroup>();
		_contents = _grid.transform.childCount;
		// This counts scroll steps: 10 children with 4 per page gives 6, so _pagePos gets 7 stops
		// at 0, 1/6, ..., 1.
		_numPages = _contents - _itemsPerPage;

		_initialized = true;

		// When children do not exceed the per-page count, _pagePos stays null. Next and Prev then
		// return early and GetNearestPage returns 0.
		if(_numPages > 0) {
			_pagePos = new float[_numPages+1];
			for(int i = 0; i <= _numPages; i++) {
				_pagePos[i] = (float)i / _numPages;
			}
		}
	}

	public void NextPage() {
		if(!_initialized) { Init(); }
		if(_numPages <= 1) { return; }

		_curPage = GetNearestPage();

		if(_curPage < _numPages) {
			// Per-item mode moves one stop; otherwise it jumps _itemsPerPage stops, clamped to the
			// last one. For example, from stop 2 with 4 per page, the target is stop 6.
			int target = _scrollPerItem ? _curPage + 1 : _curPage + _itemsPerPage;
			target = Mathf.Clamp(target, 0, _pagePos.Length - 1);

			StartCoroutine(GoToPageCor(target));
			// Set at once, before the animation ends, so the buttons reflect the target.
			_curPage = target;
			UpdatePageButtons();
		}
	}
	public void PrevPage() {
		if(!_initialized) { Init(); }
		if(_numPages <= 1) { return; }

		_curPage = GetNearestPage();

		if(_curPage > 0) {
			int target = _scrollPerItem ? _curPage - 1 : _curPage - _itemsPerPage;
			target = Mathf.Clamp(target, 0, _pagePos.Length - 1);

			StartCoroutine(GoToPageCor(target));
			_curPage = target;
			UpdatePageButtons();
		}
	}

	/// <summary>
	/// Lerps from the position at start toward the target stop over _pageScrollDuration seconds,
	/// advancing by frame time.
	/// </summary>
	IEnumerator GoToPageCor(int page) {
		float origPos = _scrollRect.horizontalNormalizedPosition;
		float timer = 0.0f;

		while(timer < _pageScrollDuration) {
			float progress = timer / _pageScrollDuration;
			_scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(Mathf.Lerp(origPos, _pagePos[page], progress));

			timer += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Scans from the last stop to the first with a strict comparison, so a tie goes to the lower
	/// stop.
	/// </summary>
	int GetNearestPage() {
		if(_pagePos == null) { return 0; }

		 float minPosDelta = Mathf.Infinity;
		 int nearestPage = 0;

		 for(int page = _pagePos.Length - 1; page >= 0 ; page--) {
			 float posDelta = Mathf.Abs(_scrollRect.horizontalNormalizedPosition - _pagePos[page]);

			 if(posDelta < minPosDelta) {
				minPosDelta = posDelta;
				nearestPage = page;
			 }
		 }

		// Bumping up the page if we are moving and close to the edge
		if(nearestPage == 0 && _scrollRect.horizontalNormalizedPosition > 0) {
			nearestPage = 1;
		} else if(nearestPage == _pagePos.Length - 1 && _scrollRect.horizontalNormalizedPosition < 1) {
			nearestPage = _pagePos.Length - 2;
		}

		return nearestPage;
	}

	void UpdatePageButtons() {
		if(_pagePos != null && _nextButton != null) {
			// Next is enabled until the last stop, and Prev is enabled above stop 0.
			_nextButton.interactable = _curPage < _pagePos.Length - 1;
		}

		if(_prevButton != null) {
			_prevButton.interactable = _curPage > 0;
		}
	}

	public void OnBeginDrag(PointerEventData eventData) {
		if(!_initialized) { Init(); }
	}

	public void OnDrag(PointerEventData eventData) { }

	/// <summary>
	/// A drag can leave the view anywhere, so the current stop and buttons are recomputed from the
	/// final position.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData) {
		_curPage = GetNearestPage();
		UpdatePageButtons();
	}
}
