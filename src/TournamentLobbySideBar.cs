/*
 * Start puts the bar in its collapsed spot, subscribes Fill to
 * TournamentDataManager.ProgressiveLitesUpdated and fills once from the manager's current array.
 * Each later notification rebuilds the list from scratch, one entry per tournament running at the
 * current server time. The position is a three-way state kept in _expanded and _hidden, and every
 * move first kills any tween on _root, so the latest call wins. OnDestroy undoes the subscription
 * and the instance link.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Lobby side bar listing the running tournaments, one TournamentStartWindowView per tournament.
/// It sits collapsed at the screen edge and slides out when expanded.
/// </summary>
public class TournamentLobbySideBar : MonoBehaviour
{
	public static TournamentLobbySideBar instance;

	public RectTransform _root;
	public Vector2 _collapsedPos;
	public Vector2 _expandedPos;
	/// <summary>
	/// Added to _collapsedPos to get the off-screen position used by Hide and HideImmediate.
	/// </summary>
	public Vector2 _hiddenOffset;
	public float _animTime = 0.3f;
	public TournamentStartWindowView _entryPrefab;
	public Transform _entryParent;

	private readonly List<TournamentStartWindowView> _entries = new List<TournamentStartWindowView>();
	private bool _expanded;
	private bool _hidden;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		_root.anchoredPosition = _collapsedPos;
		if (TournamentDataManager.instance != null)
		{
			TournamentDataManager.instance.ProgressiveLitesUpdated += Fill;
			Fill(TournamentDataManager.instance._tournaments);
		}
	}

	void OnDestroy()
	{
		if (TournamentDataManager.instance != null)
		{
			TournamentDataManager.instance.ProgressiveLitesUpdated -= Fill;
		}
		// A newer bar may have taken instance in its own Awake; only the current owner resets it.
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Fill(Tournament[] tournaments)
	{
		// Clearing first keeps repeated notifications from stacking duplicate entries.
		Clear();
		if (tournaments == null || _entryPrefab == null)
		{
			return;
		}
		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		for (int i = 0; i < tournaments.Length; i++)
		{
			if (tournaments[i] == null || !tournaments[i].IsRunning(now))
			{
				continue;
			}
			// Falls back to this object as parent; false keeps the prefab's local layout instead
			// of its world position.
			var entry = Instantiate(_entryPrefab, _entryParent != null ? _entryParent : transform, false);
			entry.Init(tournaments[i]);
			_entries.Add(entry);
		}
	}

	public void Clear()
	{
		for (int i = 0; i < _entries.Count; i++)
		{
			if (_entries[i] != null)
			{
				Destroy(_entries[i].gameObject);
			}
		}
		_entries.Clear();
	}

	public void ShowExpanded(bool animate)
	{
		_hidden = false;
		_expanded = true;
		MoveTo(_expandedPos, animate);
	}

	public void ToggleExpanded()
	{
		_hidden = false;
		_expanded = !_expanded;
		MoveTo(_expanded ? _expandedPos : _collapsedPos, true);
	}

	/// <summary>
	/// Slides off screen; with destroy the bar removes itself once out, so the lobby loads a
	/// fresh one next time.
	/// </summary>
	public void Hide(bool destroy)
	{
		// Already hidden means no second slide, and a destroy request takes effect at once.
		if (_hidden)
		{
			if (destroy)
			{
				Destroy(gameObject);
			}
			return;
		}
		_hidden = true;
		_expanded = false;
		_root.DOKill();
		_root.DOAnchorPos(_collapsedPos + _hiddenOffset, _animTime).OnComplete(() =>
		{
			// The bar may be destroyed before the slide ends; Unity's overloaded == makes a
			// destroyed object compare equal to null.
			if (destroy && this != null)
			{
				Destroy(gameObject);
			}
		});
	}

	public void HideImmediate()
	{
		_hidden = true;
		_expanded = false;
		_root.DOKill();
		_root.anchoredPosition = _collapsedPos + _hiddenOffset;
	}

	private void MoveTo(Vector2 pos, bool animate)
	{
		_root.DOKill();
		if (animate)
		{
			_root.DOAnchorPos(pos, _animTime);
		}
		else
		{
			_root.anchoredPosition = pos;
		}
	}
}
