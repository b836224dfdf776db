/*
 * A virtualized scroll list: a fixed pool of views is laid out at fixed spacing and recycled as
 * the user scrolls, so any number of items needs only _poolSize objects. Init measures the visible
 * length, builds the pool and positions it. AddItem appends data, grows ContentLength and binds
 * one of the first _poolSize views. On each scroll, OnScrollMethod turns the normalized Value into
 * a first index, _psi. For each step that index moved, it rotates a view from one end of the pool
 * to the other and rebinds it to the item at its new index.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System;

public class ScrollableAreaWithPool : ScrollableAreaWithPool<ScrollableAreaPoolItem<FacebookUser>, FacebookUser> { }

public class ScrollableAreaWithPool<PoolItemType, ItemType> : tk2dUIScrollableArea where PoolItemType : ScrollableAreaPoolItem<ItemType> where ItemType : ScrollableAreaItem {
	/// <summary>
	/// Set in Awake, so the most recently awakened list is the one referenced.
	/// </summary>
	public static ScrollableAreaWithPool<PoolItemType, ItemType> instance;

	//setup from prefab
	public GameObject _poolItemPrefab;
	public Transform _poolItemParent;
	public SizedObject _visibleAreaSize;
	public Vector2 _startingPosition;

	public float _deltaBetweenItems;
	public int _poolSize = 50;
	public bool _isDeltaStatic = true;
	
	protected Transform _contentContainer;

	int _visiblePoolSize;
	protected bool _isInitialized = false;
	//setup from script
	protected List<PoolItemType> _pool = new List<PoolItemType>();
	protected List<ItemType> _items = new List<ItemType>();

	protected int _previousPsi;

	protected virtual void Awake() {
		instance = this;
	}

	protected virtual void Init() {
		if(_isInitialized) {
			return;
		}
		if(contentContainer == null) {
			FC.Debug.LogError("ScrollableAreaWithPool.Awake: containContainer can't be null");
			return;
		}
		_contentContainer = contentContainer.transform;

		if(_visibleAreaSize == null) {
			FC.Debug.LogError("ScrollableAreaWithPool.Awake: _visibleAreaSize can't be null");
			return;
		}
		
		_visibleAreaSize.UpdateValues();
		
		// On the scroll axis, the visible length is the area's dimension minus half the starting
		// offset.
		VisibleAreaLength = (scrollAxes == Axes.XAxis) ? _visibleAreaSize._dimensions.x - _startingPosition.x*0.5f : _visibleAreaSize._dimensions.y - _startingPosition.y*0.5f;
		// For example, a visible length of 600 with 100 spacing gives 6 visible views.
		_visiblePoolSize = Mathf.RoundToInt(VisibleAreaLength / _deltaBetweenItems);
	
		GeneratePool(_poolSize, _poolItemPrefab, _poolItemParent);
		SetupPositions();

		_isInitialized = true;
	}
	
	public virtual void Clear() {
		if(!_isInitialized) {
			return;
		}
		_items.Clear();
		// Hides every view and restores its scale. Positions are reset because recycling has moved
		// the views.
		for(int ind=0; ind < _poolSize; ind++) {
			_pool[ind]._t.localScale = Vector3.one;
			_pool[ind]._go.SetActive(false);
		}
		SetupPositions();
		Value = 0;
		ContentLength = 0;
	}

	void GeneratePool(int poolSize, GameObject prefab, Transform parent) {
		// This only logs; the loop below still adds poolSize more views.
		if(_pool.Count != 0) {
			FC.Debug.LogError("ScrollableAreaWithPool.GeneratePool : someone called generate pool after it was already was generated");
		}
		for(int ind=0; ind < poolSize; ind++) {
			GameObject go = (GameObject) Instantiate(prefab);
			PoolItemType item = go.GetComponent<PoolItemType>();
			// The prefab must carry a PoolItemType component with _t and _go set.
			item._t.parent = parent;
			item._t.localScale = Vector3.one;
			item._go.SetActive(false);
			_pool.Add(item);
			OnItemCreated(item);
		}
	}

	//this is the place for the client to do initial setup of the item
	protected virtual void OnItemCreated(PoolItemType item) {}

	protected virtual void SetupPositions() {
		for(int ind=_pool.Count-1; ind >= 0; ind--) {
			_pool[ind]._t.localPosition = PositionAtIndex(ind);
		}
	}

	/// <summary>
	/// For example, a start of (10,0) with 100 spacing on the X axis puts index 3 at (310,0,0).
	/// When the spacing is not static, every view is placed at zero.
	/// </summary>
	protected virtual Vector3 PositionAtIndex(int index) {
		if(!_isDeltaStatic) {
			return Vector3.zero;
		}
		if(scrollAxes == Axes.XAxis) {
			return _startingPosition.ToVector3() + new Vector3(_deltaBetweenItems*index, 0f, 0f);
		}
		else {
			return _startingPosition.ToVector3() + new Vector3(0f, _deltaBetweenItems*index, 0f);
		}
	}

	protected virtual float CalculateContentLength() {
		if(_isDeltaStatic) {
			// For example, 80 items at a spacing of 100 give a content length of 8000.
			float contentLength = Mathf.Clamp(Mathf.Abs(_deltaBetweenItems) * _items.Count, 0, float.MaxValue);
			return contentLength;
		}
		else {
			return 0;
		}
	}

	/// <summary>
	/// Returns null without adding if an equal item is already listed. It also returns null once
	/// the list outgrows the pool; that item is stored and bound later when scrolling brings it
	/// into range.
	/// </summary>
	public virtual PoolItemType AddItem(ItemType user) {
		if(!_isInitialized) {
			Init();
		}
		int count = _items.Count;
		for(int ind=0; ind < count; ind++) {
			if(user.Equals(_items[ind])) {
				return null;
			}
		}
		_items.Add(user);
		ContentLength = CalculateContentLength();
		
		int last = _items.Count - 1;
		if(last < _poolSize) {
			PoolItemType item = _pool[last];
			item._go.SetActive(true);
			item._data = user;
			return item;
		}

		return null;
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the internal list.
	/// </summary>
	public List<ItemType> GetItems() {
		List<ItemType> itemsCopy = new List<ItemType>();
		int count = _items.Count;
		for(int ind=0; ind < count; ind++) {
			itemsCopy.Add(_items[ind]);
		}
		return itemsCopy;
	}
	
	public bool HasItems {
		get {
			return _items != null && _items.Count > 0;
		}
	}

	/// <summary>
	/// Converts the normalized Value to content units: Value 0.5 with content 8000 and a visible
	/// length of 600 gives 3700.
	/// </summary>
	protected float _scrollPosition {
		get {
			return (Value * (ContentLength - VisibleAreaLength));
		}
	}
	/// <summary>
	/// The index of the item bound to pool slot 0: the first item at the scroll position, minus
	/// half the views that are off screen. For example, 3700 / 100 = 37; a pool of 50 with 6
	/// visible subtracts 22, giving 15, clamped to between 0 and the item count.
	/// </summary>
	protected virtual int _psi {
		get {
			if(_isDeltaStatic) {
				int result = Mathf.FloorToInt(_scrollPosition / Mathf.Abs(_deltaBetweenItems));
				return Mathf.Clamp(result - Mathf.RoundToInt((_poolSize-_visiblePoolSize)*0.5f), 0, _items.Count);
			}
			else {
				return 0;
			}
		}
	}

	/// <summary>
	/// The axis position of the last item, used as the limit for recycling.
	/// </summary>
	protected virtual float _valueExtremum {
		get {
			if(_isDeltaStatic) {
				return (_deltaBetweenItems * (_items.Count-1) + ((scrollAxes == Axes.XAxis) ? _startingPosition.x : _startingPosition.y));
			}
			else {
				return 0f;
			}
		}
	}

	protected virtual float ValueAtIndex(int index) {
		if(_isDeltaStatic) {
			return (_deltaBetweenItems * index + ((scrollAxes == Axes.XAxis) ? _startingPosition.x : _startingPosition.y));
		}
		else {
			return 0f;
		}
	}

	//index of the item you're talking about that needs to have its info changed
	protected virtual int Index(int i, int psi, int count) {
		//i - index of item we're talking about
		//psi - current position index
		//count - the local changeAmount of items from last time we updated
		return (psi - (Math.Sign(count)*i) + _poolSize - ((count > 0) ? 1 : 0));
	}
	
	//this function should be called, when current axis value changes
	protected override void OnScrollMethod() {
		base.OnScrollMethod();

		int psi = _psi;
		int deltaPsi = psi - _previousPsi;
		float valueExtremum = _valueExtremum;
		
		// Loops once per index moved, so a fast scroll rotates several views in one call. A view
		// is rotated only if the value at its target index does not pass the last item's position.
		for(int dip = Mathf.Abs(deltaPsi)-1; dip >=0; dip--) {
			float itemValueAtIndex = ValueAtIndex(Index(dip, psi, deltaPsi));
			if(itemValueAtIndex <= valueExtremum) {
				if(deltaPsi > 0) {
					MoveFirstItemToEnd(psi-dip);
				}
				else if(deltaPsi < 0) {
					MoveLastItemToBegining(psi+dip);
				}
			}
		}
		
		_previousPsi = psi;
	}
	
	/// <summary>
	/// Moves slot 0 to the end, binds it to item psi + poolSize - 1, and places it one spacing past
	/// the previous last view in world space.
	/// </summary>
	protected virtual void MoveFirstItemToEnd(int psi) {
		PoolItemType t = _pool[0];
		_pool.RemoveAt(0);
		_pool.Add(t);
		UpdatePoolItemAtIndex(_poolSize-1, psi);
		if(_isDeltaStatic) {
			Vector3 delta = (scrollAxes == Axes.XAxis) ? new Vector3(_deltaBetweenItems, 0f, 0f) : new Vector3(0f, _deltaBetweenItems, 0f);
			t._t.position = _pool[_poolSize-2]._t.position + delta;
		}
	}
	
	/// <summary>
	/// Moves the last slot to the front, binds it to item psi, and places it one spacing before the
	/// old first view.
	/// </summary>
	protected virtual void MoveLastItemToBegining(int psi) {
		PoolItemType t = _pool[_poolSize-1];
		_pool.RemoveAt(_poolSize-1);
		_pool.Insert(0, t);
		UpdatePoolItemAtIndex(0, psi);
		t._t.position = _pool[1]._t.position - new Vector3(_deltaBetweenItems, 0, 0);
		if(_isDeltaStatic) {
			Vector3 delta = (scrollAxes == Axes.XAxis) ? new Vector3(_deltaBetweenItems, 0f, 0f) : new Vector3(0f, _deltaBetweenItems, 0f);
			t._t.position = _pool[1]._t.position - delta;
		}
	}
	
	/// <summary>
	/// Out-of-range positions leave the view bound to its previous data.
	/// </summary>
	protected virtual void UpdatePoolItemAtIndex(int index, int psi) {
		int pos = index+psi;
		if(pos >= 0 && pos < _items.Count) {
			PoolItemType item = _pool[index];
			item._data = _items[pos];
		}
	}

	public virtual void ScrollTo(float pos) {
		// Value is normalized, so pos is divided by the scrollable length. When content equals the
		// visible length this becomes a division by zero.
		Value = pos / (ContentLength - VisibleAreaLength);
		OnScrollMethod();
	}
	
	/// <summary>
	/// Tweens Value linearly with HOTween and calls OnScrollMethod on every update, so recycling
	/// keeps pace with the animation.
	/// </summary>
	public virtual void ScrollTo(float pos, float duration, System.Action cb = null) {
		HOTween.To(this, duration, new TweenParms()
			.Prop("Value",(pos/(ContentLength - VisibleAreaLength)))
			.Ease(EaseType.Linear)
			.OnComplete(()=>{ if(cb != null) { cb(); }})
			.OnUpdate(OnScrollMethod)
		);
	}
}
