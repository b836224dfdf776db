using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the reels of the loaded machine and gives access to them and their cells. Visible cells
/// are counted from 0 at the top; the cell lists that include the hidden cells start with the one
/// above the window, so there the visible cells start at index 1.
/// </summary>
public class ReelManagerView : MonoBehaviour
{
	public static ReelManagerView instance;

	private List<ReelController> _reels = new List<ReelController>();
	private SlotMachine _slotMachine;
	private bool _setupComplete;
	private Action _onMachineSetupComplete;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		if (_slotMachine != null)
		{
			_slotMachine.OnLoad -= OnMachineLoaded;
		}
	}

	/// <summary>
	/// Raised once the machine's reels show its first board; a handler added later is called at
	/// once.
	/// </summary>
	public event Action OnMachineSetupComplete
	{
		add
		{
			_onMachineSetupComplete += value;
			if (_setupComplete && value != null)
			{
				value();
			}
		}
		remove
		{
			_onMachineSetupComplete -= value;
		}
	}

	public int _NumReels
	{
		get { return _reels.Count; }
	}

	/// <summary>
	/// Replaces the reels with those of the layout, side by side under the machine's reel holder.
	/// </summary>
	public void CreateReels(SlotMachine slotMachine, ReelsConfig config)
	{
		for (int i = 0; i < _reels.Count; i++)
		{
			if (_reels[i] != null)
			{
				Destroy(_reels[i].gameObject);
			}
		}
		_reels.Clear();
		_setupComplete = false;

		if (_slotMachine != slotMachine)
		{
			if (_slotMachine != null)
			{
				_slotMachine.OnLoad -= OnMachineLoaded;
			}
			_slotMachine = slotMachine;
			_slotMachine.OnLoad += OnMachineLoaded;
		}

		config.Init();
		SlotMachineThemeConfig theme = slotMachine._model._themeConfig;
		Vector2 size = theme != null ? theme._SymbolSize : Vector2.zero;
		if (size == Vector2.zero)
		{
			size = new Vector2(config._SymbolWidth, config._SymbolHeight);
		}
		float padding = theme != null ? theme._ReelPadding : config._ReelPadding;
		Transform canvas = slotMachine._uiManagerSlotMachine != null ? slotMachine._uiManagerSlotMachine._reelCanvas : null;

		for (int reel = 0; reel < config._NumReels; reel++)
		{
			ReelController controller = config._ReelPrefab != null ? Instantiate(config._ReelPrefab) : new GameObject("Reel").AddComponent<ReelController2D>();
			controller.gameObject.name = "Reel " + reel;
			controller.transform.SetParent(slotMachine._reelsHolder, false);
			controller.transform.localPosition = new Vector3((reel - (config._NumReels - 1) * 0.5f) * (size.x + padding), 0f, 0f);
			controller.Init(reel, config, canvas, size.x, padding);
			controller.SetupReel(config, size.x, size.y);
			_reels.Add(controller);
		}

		if (ReelSpinManager.instance != null)
		{
			ReelSpinManager.instance.SetUpForMachine(_reels, theme);
		}
	}

	private void OnMachineLoaded(SlotMachineThemeConfig themeConfig)
	{
		SymbolCollectionManagerModel scmm = _slotMachine._model._symbolCollectionManagerModel;
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			int position = reel < scmm._lastFinalBoardPositions.Length ? scmm._lastFinalBoardPositions[reel] : 0;
			_reels[reel].ShowBoard(position);
		}
		UpdateReelLocks();
		_setupComplete = true;
		if (_onMachineSetupComplete != null)
		{
			_onMachineSetupComplete();
		}
	}

	public ReelController GetReel(int reel)
	{
		return reel >= 0 && reel < _reels.Count ? _reels[reel] : null;
	}

	public Vector3 GetReelPosition(int reel)
	{
		return _reels[reel].transform.position;
	}

	public ReelSymbol[] GetSymbols(int reel, bool includeHidden = false)
	{
		return includeHidden ? _reels[reel]._symbols : _reels[reel]._symbolsVisible;
	}

	public Vector3[] GetSymbolPositions(int reel, bool includeHidden)
	{
		ReelSymbol[] symbols = GetSymbols(reel, includeHidden);
		Vector3[] positions = new Vector3[symbols.Length];
		for (int i = 0; i < symbols.Length; i++)
		{
			positions[i] = symbols[i].GetPosition();
		}
		return positions;
	}

	public ReelSymbol GetVisibleSymbol(SymbolPosition position)
	{
		return _reels[position._reel]._symbolsVisible[position._position];
	}

	public void ForEachReel(Action<ReelController> action)
	{
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			action(_reels[reel]);
		}
	}

	/// <summary>
	/// Calls the action for every visible cell (every cell with includeHidden) with its reel and
	/// its index s in the reel's full symbol array GetSymbols(reel, true), where the hidden cell
	/// above comes first: visible rows have s from 1, so callers index visible-only arrays with
	/// s - 1.
	/// </summary>
	public void ForEachSymbol(Action<ReelSymbol, int, int> action, bool includeHidden = false)
	{
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			ReelSymbol[] symbols = GetSymbols(reel, true);
			int visibleCount = GetSymbols(reel, false).Length;
			for (int s = 0; s < symbols.Length; s++)
			{
				if (includeHidden || (s >= 1 && s <= visibleCount))
				{
					action(symbols[s], reel, s);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the form with the symbol, calls the action with the reel and the index in
	/// GetSymbols(reel, includeHidden): the visible row from 0 by default.
	/// </summary>
	public void ForEachSymbol(Action<int, int> action, bool includeHidden = false)
	{
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			int count = GetSymbols(reel, includeHidden).Length;
			for (int s = 0; s < count; s++)
			{
				action(reel, s);
			}
		}
	}

	public void ForEachSymbol(Action<ReelSymbol> action, bool includeHidden = false)
	{
		ForEachSymbol((symbol, reel, s) => action(symbol), includeHidden);
	}

	public void HideReels()
	{
		ForEachReel(reel => reel.gameObject.SetActive(false));
	}

	public void ShowReels()
	{
		ForEachReel(reel => reel.gameObject.SetActive(true));
	}

	/// <summary>
	/// Moves a reel by distance symbols over time along the curve (for yield return).
	/// </summary>
	public IEnumerator NudgeReel(int reel, int distance, AnimationCurve curve, float time)
	{
		return _reels[reel].Nudge(distance, curve, time);
	}

	public void SetAnticipationActive(int reel, bool active)
	{
		ReelController controller = GetReel(reel);
		if (controller != null)
		{
			controller.SetAnticipation(active);
		}
	}

	public void ToggleReelColliders(bool enabled)
	{
		ForEachReel(reel => reel.SetColliderEnabled(enabled));
	}

	/// <summary>
	/// Shows the lock of every reel the model keeps locked.
	/// </summary>
	public void UpdateReelLocks()
	{
		if (_slotMachine == null)
		{
			return;
		}
		SymbolCollectionManagerModel scmm = _slotMachine._model._symbolCollectionManagerModel;
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			_reels[reel].SetLocked(scmm.IsReelLocked(reel));
		}
	}

	public void SetReelEdit(bool edit)
	{
		ForEachReel(reel => reel.SetEditMode(edit));
	}
}
