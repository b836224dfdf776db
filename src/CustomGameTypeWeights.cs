using System;
using UnityEngine;

/// <summary>
/// Draws a game type for every spin from weights (separate weights for free spins). Other
/// mechanics read GameType; -1 means no game type was drawn.
/// </summary>
public class CustomGameTypeWeights : CustomMechanics
{
	[Serializable]
	public class GameTypeWeight
	{
		public int _gameType;
		public double _weight = 1;
		public double _freeSpinWeight = 1;
	}

	public GameTypeWeight[] _weights = new GameTypeWeight[0];

	private WeightedItems<int> _baseWeights;
	private WeightedItems<int> _freeWeights;

	public int GameType { get; private set; }

	protected override void Init()
	{
		GameType = -1;
		_baseWeights = new WeightedItems<int>("Base Game Types");
		_freeWeights = new WeightedItems<int>("Free Game Types");
		for (int i = 0; i < _weights.Length; i++)
		{
			_baseWeights.Add(_weights[i]._gameType, _weights[i]._weight);
			_freeWeights.Add(_weights[i]._gameType, _weights[i]._freeSpinWeight);
		}
		_model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
	}

	public override void Unload()
	{
		_model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
	}

	private void OnBeforeFinalBoardGeneration()
	{
		if (_weights.Length == 0)
		{
			GameType = -1;
			return;
		}
		WeightedItems<int> weights = _model._spinType == SlotMachineModel.SpinType.FreeSpin ? _freeWeights : _baseWeights;
		GameType = weights.GetRandomItem();
	}
}
