using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expanding symbols: a reel on which one of _expandingSymbols lands fills up with it. The board
/// is changed as soon as it is generated, so the wins count the expanded reels; after the reels
/// stop the expansion is shown, through an IExpandingSymbolsAnimator on the same object when
/// there is one.
/// </summary>
public class ExpandingSymbolsView : MonoBehaviour
{
	public SymbolValue[] _expandingSymbols = { SymbolValue.Hi_Expanding_Wild, SymbolValue.Hi_Expanding_Scatter };
	public float _expandTime = 0.5f;

	/// <summary>
	/// True when the last board had a reel to expand.
	/// </summary>
	public bool _triggered { get; private set; }

	private Dictionary<int, SymbolValue> _expandedReels = new Dictionary<int, SymbolValue>();
	private Dictionary<int, int> _landedRows = new Dictionary<int, int>();
	private SlotMachineModel _model;

	void Start()
	{
		_model = SlotMachine.instance._model;
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
	}

	void OnDestroy()
	{
		if (_model != null)
		{
			_model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
		}
	}

	private void OnAfterBoardGeneration(SlotMachineModel.SpinType spinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
	{
		if (phase != BoardGenerationPhase.Final)
		{
			return;
		}
		_expandedReels.Clear();
		_landedRows.Clear();
		for (int reel = 0; reel < board.Length; reel++)
		{
			for (int row = 0; row < board[reel].Length && !_expandedReels.ContainsKey(reel); row++)
			{
				SymbolValue value = board[reel][row]._symbolValue;
				if (System.Array.IndexOf(_expandingSymbols, value) >= 0)
				{
					_expandedReels[reel] = value;
					_landedRows[reel] = row;
				}
			}
		}
		foreach (KeyValuePair<int, SymbolValue> expanded in _expandedReels)
		{
			SymbolSpriteData[] cells = board[expanded.Key];
			for (int row = 0; row < cells.Length; row++)
			{
				cells[row] = _model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(expanded.Value);
			}
		}
		_triggered = _expandedReels.Count > 0;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		if (!_triggered)
		{
			yield break;
		}

		IExpandingSymbolsAnimator animator = GetComponent<IExpandingSymbolsAnimator>();
		int index = 0;
		foreach (KeyValuePair<int, SymbolValue> expanded in _expandedReels)
		{
			ReelController2D reel = ReelManagerView.instance.GetReel(expanded.Key) as ReelController2D;
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(expanded.Key);
			ReelSymbol landed = symbols[Mathf.Clamp(_landedRows[expanded.Key], 0, symbols.Length - 1)];
			SymbolSpriteData data = _model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(expanded.Value);
			SymbolAnimation prefab = data._expandingSymbolAnimation != null ? data._expandingSymbolAnimation : data._symbolAnimationPrefab;

			if (animator != null && reel != null)
			{
				animator.Animate(reel, landed, prefab, landed.GetPosition(), _expandTime, index);
			}
			else
			{
				for (int row = 0; row < symbols.Length; row++)
				{
					symbols[row].ClearData();
					symbols[row].SetSpriteData(_model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(expanded.Value));
				}
			}
			index++;
		}

		yield return new WaitForSeconds(_expandTime);
	}
}
