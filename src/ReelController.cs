using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One reel of the machine: a column of cells (one above the window, the visible rows, one
/// below) that scrolls through the active reel strips while it spins and lands on the model's
/// final board. The reel spin manager starts it with a timeline (ReelSpinInfo) and it reports its
/// stop through the callback it was given.
/// </summary>
public class ReelController : MonoBehaviour
{
	/// <summary>
	/// Symbols per second when a timeline does not say.
	/// </summary>
	public const float DEFAULT_SYMBOLS_PER_SECOND = 20f;

	public GameObject _anticipation;
	public GameObject _lockOverlay;
	public Collider _collider;

	public int _reelId { get; private set; }

	public ReelSymbol[] _symbols { get; private set; }
	public ReelSymbol[] _symbolsVisible { get; private set; }

	public bool _isSpinning { get; private set; }

	/// <summary>
	/// Called with the reel, the cell and its new data every time a cell takes a new symbol while
	/// the reel turns.
	/// </summary>
	public event Action<int, ReelSymbol, SymbolSpriteData> _onCycleSymbol;

	/// <summary>
	/// Called with the reel and the stretch of the timeline that begins.
	/// </summary>
	public event Action<int, ReelSpinInfo> _onSpinInfoStarted;

	protected ReelsConfig _config;
	protected Transform _canvas;
	protected float _symbolWidth = 1f;
	protected float _symbolHeight = 1f;
	protected float _padding;
	protected int _numVisible;

	protected int _stripPosition;
	protected float _offset;

	private List<ReelSpinInfo> _infos;
	private int _finalPosition;
	private Action<int> _onStopped;
	private bool _editMode;

	protected float _step
	{
		get { return _symbolHeight + _padding; }
	}

	public virtual void Init(int reelId, ReelsConfig config, Transform canvas, float symbolWidth, float padding)
	{
		_reelId = reelId;
		_config = config;
		_canvas = canvas;
		_symbolWidth = symbolWidth;
		_padding = padding;
		int reelIndex = config != null && reelId < config._NumReels ? reelId : 0;
		_numVisible = config != null && config._NumReels > 0 ? config._Reels[reelIndex]._NumSymbolsVisible : 1;
		CreateSymbols();
	}

	public virtual void SetupReel(ReelsConfig config, float width, float height, Transform parent = null)
	{
		_config = config;
		_symbolWidth = width;
		_symbolHeight = height;
		if (parent != null)
		{
			transform.SetParent(parent, false);
		}
		if (_symbols == null)
		{
			CreateSymbols();
		}
		LayoutSymbols();
	}

	private void CreateSymbols()
	{
		if (_symbols != null)
		{
			for (int i = 0; i < _symbols.Length; i++)
			{
				if (_symbols[i] != null)
				{
					Destroy(_symbols[i].gameObject);
				}
			}
		}

		ReelSymbol prefab = _config != null ? _config._ActiveSymbolPrefab : null;
		_symbols = new ReelSymbol[_numVisible + 2];
		_symbolsVisible = new ReelSymbol[_numVisible];
		for (int i = 0; i < _symbols.Length; i++)
		{
			ReelSymbol symbol = prefab != null ? Instantiate(prefab) : new GameObject("Symbol").AddComponent<ReelSymbol2D>();
			symbol.gameObject.name = "Symbol " + i;
			symbol.transform.SetParent(transform, false);
			_symbols[i] = symbol;
		}
		UpdatePlaces();
		LayoutSymbols();
	}

	/// <summary>
	/// Cell k of the column is visible row k - 1: -1 above the window, _numVisible below it.
	/// </summary>
	protected void UpdatePlaces()
	{
		for (int k = 0; k < _symbols.Length; k++)
		{
			PlaceCell(_symbols[k], k);
			if (k >= 1 && k <= _numVisible)
			{
				_symbolsVisible[k - 1] = _symbols[k];
			}
		}
	}

	protected virtual void PlaceCell(ReelSymbol symbol, int k)
	{
		symbol.SetPlace(_reelId, k - 1);
	}

	protected void LayoutSymbols()
	{
		if (_symbols == null)
		{
			return;
		}
		float top = (_numVisible - 1) * 0.5f * _step;
		for (int k = 0; k < _symbols.Length; k++)
		{
			_symbols[k].transform.localPosition = new Vector3(0f, top - (k - 1) * _step - _offset * _step, 0f);
		}
	}

	/// <summary>
	/// The symbol data of a strip position of the active strips for this reel.
	/// </summary>
	protected virtual SymbolSpriteData GetStripData(int position)
	{
		SlotMachineModel model = SlotMachine.instance != null ? SlotMachine.instance._model : null;
		if (model == null)
		{
			return null;
		}
		OrderedReels reels = model._symbolCollectionManagerModel.GetReelsConfig();
		if (reels == null || _reelId >= reels._NumReels)
		{
			return null;
		}
		OrderedReels.SymbolData entry = reels.GetSymbolData(_reelId, position);
		if (entry == null)
		{
			return null;
		}
		SymbolSpriteData data = model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(entry._value);
		data.SetStripPosition(entry._reelStripPosition);
		data.SetTallSymbolData(entry);
		return data;
	}

	protected void AssignCell(ReelSymbol symbol, SymbolSpriteData data, bool notify)
	{
		symbol.ClearData();
		if (data != null)
		{
			symbol.SetSpriteData(data, true, this);
		}
		if (notify && _onCycleSymbol != null)
		{
			_onCycleSymbol(_reelId, symbol, data);
		}
	}

	/// <summary>
	/// Fills the column from the strip around a position (the top visible row).
	/// </summary>
	protected void ShowStripAt(int position)
	{
		_stripPosition = position;
		_offset = 0f;
		for (int k = 0; k < _symbols.Length; k++)
		{
			AssignCell(_symbols[k], GetStripData(position + k - 1), false);
		}
		LayoutSymbols();
	}

	/// <summary>
	/// Shows the model's final board on the visible rows (top row first) and the strip around it
	/// on the hidden cells.
	/// </summary>
	protected void ShowFinalBoard()
	{
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		_offset = 0f;
		_stripPosition = _finalPosition;
		AssignCell(_symbols[0], GetStripData(_finalPosition - 1), false);
		for (int row = 0; row < _numVisible; row++)
		{
			SymbolSpriteData data = scmm.GetNextFinalBoardSymbol(_reelId);
			AssignCell(_symbolsVisible[row], data != null ? new SymbolSpriteData(data) : GetStripData(_finalPosition + row), false);
		}
		AssignCell(_symbols[_symbols.Length - 1], GetStripData(_finalPosition + _numVisible), false);
		LayoutSymbols();
	}

	/// <summary>
	/// Scrolls the reel down by a number of symbols (fractions allowed) at once; every cell that
	/// leaves the window comes back at the top with the next strip symbol.
	/// </summary>
	public void Spin(float symbols, float speed = 0f)
	{
		_offset += symbols;
		while (_offset >= 1f)
		{
			_offset -= 1f;
			StepDown();
		}
		while (_offset < 0f)
		{
			_offset += 1f;
			StepUp();
		}
		LayoutSymbols();
	}

	/// <summary>
	/// The bottom cell wraps to the top with the strip symbol before the top row.
	/// </summary>
	private void StepDown()
	{
		ReelSymbol bottom = _symbols[_symbols.Length - 1];
		for (int k = _symbols.Length - 1; k > 0; k--)
		{
			_symbols[k] = _symbols[k - 1];
		}
		_symbols[0] = bottom;
		_stripPosition--;
		UpdatePlaces();
		AssignCell(bottom, GetStripData(_stripPosition - 1), true);
	}

	private void StepUp()
	{
		ReelSymbol top = _symbols[0];
		for (int k = 0; k < _symbols.Length - 1; k++)
		{
			_symbols[k] = _symbols[k + 1];
		}
		_symbols[_symbols.Length - 1] = top;
		_stripPosition++;
		UpdatePlaces();
		AssignCell(top, GetStripData(_stripPosition + _numVisible), true);
	}

	/// <summary>
	/// Starts the timeline; the reel lands on finalPosition (whose visible rows are the model's
	/// final board) when the timeline ends, then calls onStopped with its id.
	/// </summary>
	public void StartSpin(List<ReelSpinInfo> infos, int finalPosition, Action<int> onStopped)
	{
		_infos = infos;
		_finalPosition = finalPosition;
		_onStopped = onStopped;
		_isSpinning = true;
		for (int i = 0; i < _infos.Count; i++)
		{
			_infos[i]._started = false;
			_infos[i]._elapsedTime = 0f;
		}
	}

	/// <summary>
	/// Moves where the reel will stop; used to stop displaced before a nudge.
	/// </summary>
	public void SetFinalPosition(int finalPosition)
	{
		_finalPosition = finalPosition;
	}

	protected virtual void Update()
	{
		if (!_isSpinning)
		{
			return;
		}

		float dt = Time.deltaTime;
		while (dt > 0f && _isSpinning)
		{
			ReelSpinInfo info = CurrentInfo();
			if (info == null)
			{
				Land();
				return;
			}
			if (!info._started)
			{
				info._started = true;
				if (info._cut)
				{
					ShowStripAt(info._cutPosition);
				}
				info._reelPos = _stripPosition;
				if (_onSpinInfoStarted != null)
				{
					_onSpinInfoStarted(_reelId, info);
				}
			}
			float left = info._totalTime - info._elapsedTime;
			float used = Mathf.Min(dt, left);
			info._elapsedTime += used;
			dt -= used;
			float speed = info._symbolsPerSecond > 0f ? info._symbolsPerSecond : DEFAULT_SYMBOLS_PER_SECOND;
			Spin(speed * used);
		}
	}

	private ReelSpinInfo CurrentInfo()
	{
		if (_infos == null)
		{
			return null;
		}
		for (int i = 0; i < _infos.Count; i++)
		{
			if (_infos[i]._elapsedTime < _infos[i]._totalTime)
			{
				return _infos[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Ends the spin now (the rest of the timeline is skipped); true when the reel was spinning.
	/// </summary>
	public bool QuickStop()
	{
		if (!_isSpinning)
		{
			return false;
		}
		if (_infos != null)
		{
			for (int i = 0; i < _infos.Count; i++)
			{
				_infos[i]._started = true;
				_infos[i]._elapsedTime = _infos[i]._totalTime;
			}
		}
		Land();
		return true;
	}

	private void Land()
	{
		_isSpinning = false;
		ShowFinalBoard();
		for (int row = 0; row < _symbolsVisible.Length; row++)
		{
			ReelSymbol2D symbol = _symbolsVisible[row] as ReelSymbol2D;
			if (symbol != null && symbol._symbolAnimation != null)
			{
				symbol._symbolAnimation.ReelStopped();
			}
		}
		Action<int> onStopped = _onStopped;
		_onStopped = null;
		if (onStopped != null)
		{
			onStopped(_reelId);
		}
	}

	/// <summary>
	/// Moves the reel by distance symbols (positive moves the strip down) over time along the
	/// curve. Reaching the model's final position shows the final board.
	/// </summary>
	public IEnumerator Nudge(int distance, AnimationCurve curve, float time)
	{
		float done = 0f;
		float elapsed = 0f;
		while (elapsed < time)
		{
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(time > 0f ? elapsed / time : 1f);
			float eased = curve != null ? curve.Evaluate(t) : t;
			float target = eased * distance;
			Spin(target - done);
			done = target;
			yield return null;
		}
		Spin(distance - done);

		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		if (_reelId < scmm._lastFinalBoardPositions.Length && OrderedReels.Wrap(_stripPosition - scmm._lastFinalBoardPositions[_reelId], Mathf.Max(1, StripLength())) == 0)
		{
			_finalPosition = _stripPosition;
			scmm.ResetFinalBoardPositionOffset(_reelId);
			ShowFinalBoard();
		}
	}

	private int StripLength()
	{
		OrderedReels reels = SlotMachine.instance._model._symbolCollectionManagerModel.GetReelsConfig();
		return reels == null || _reelId >= reels._NumReels ? 1 : reels.GetStripLength(_reelId);
	}

	public void SetAnticipation(bool active)
	{
		if (_anticipation != null)
		{
			_anticipation.SetActive(active);
		}
	}

	public void SetLocked(bool locked)
	{
		if (_lockOverlay != null)
		{
			_lockOverlay.SetActive(locked);
		}
	}

	public void SetColliderEnabled(bool enabled)
	{
		if (_collider != null)
		{
			_collider.enabled = enabled;
		}
	}

	/// <summary>
	/// In edit mode a click on the reel steps it by one symbol, and the position it shows is the
	/// one the next spin repeats.
	/// </summary>
	public void SetEditMode(bool edit)
	{
		_editMode = edit;
		if (edit)
		{
			SetColliderEnabled(true);
		}
	}

	void OnMouseDown()
	{
		if (!_editMode || _isSpinning)
		{
			return;
		}
		Spin(1f);
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		int position = OrderedReels.Wrap(_stripPosition, Mathf.Max(1, StripLength()));
		scmm.SetReelPos(_reelId, position, true);
		_finalPosition = position;
		scmm.ResetFinalBoardPositionOffset(_reelId);
		ShowFinalBoard();
	}

	/// <summary>
	/// Shows the model's current board without spinning (after the theme loads).
	/// </summary>
	public void ShowBoard(int position)
	{
		_finalPosition = position;
		SlotMachine.instance._model._symbolCollectionManagerModel.ResetFinalBoardPositionOffset(_reelId);
		ShowFinalBoard();
	}
}
