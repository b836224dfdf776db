/*
 * Draws a goal by weight in Start and hands the coin prize, that goal's multiplier times the last
 * bet, to the model before anything is shown. AfterShow then rolls the ball to the goal, and
 * Finish shows the win and ends the game after _endDelay.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The Super Monkey 3D bonus: the ball rolls down the course into one of the goals, drawn by
/// weight, and wins that goal's multiple of the bet.
/// </summary>
public class SuperMonkeyBonus3d : MiniGameBase
{
	public Transform _ball;
	public Transform[] _goals = new Transform[0];
	public float[] _goalMultipliers = new float[0];
	public int[] _goalWeights = new int[0];
	public TextBoxProxy _winText;
	public float _rollTime = 3f;
	public float _endDelay = 2f;

	private int _goal;

	/// <summary>
	/// One game's winnings, for the simulator.
	/// </summary>
	public double GetSimulatorWinnings()
	{
		return _goalMultipliers[PickGoal()] * SlotMachine.instance._model._lastBetAmount;
	}

	private int PickGoal()
	{
		int total = 0;
		for (int i = 0; i < _goalMultipliers.Length; i++)
		{
			// Goals past the end of _goalWeights weigh 1 and negative weights count as 0.
			total += i < _goalWeights.Length ? Mathf.Max(0, _goalWeights[i]) : 1;
		}
		// When every weight is 0 the roll is 0, no goal matches and the last goal is returned.
		int roll = UnityEngine.Random.Range(0, Mathf.Max(1, total));
		for (int i = 0; i < _goalMultipliers.Length; i++)
		{
			int w = i < _goalWeights.Length ? Mathf.Max(0, _goalWeights[i]) : 1;
			// Example: weights {3,1,1} and roll 3 skip goal 0 (roll becomes 0) and pick goal 1.
			if (roll < w)
			{
				return i;
			}
			roll -= w;
		}
		return _goalMultipliers.Length - 1;
	}

	protected override void Start()
	{
		base.Start();
		_goal = PickGoal();
		double bet = SlotMachine.instance._model._lastBetAmount;
		_totalWinnings = (ObscuredDouble)(_goalMultipliers[_goal] * bet);
		_genericCoinPrize.SetQuantity(_totalWinnings, true);
		HandlePrizes(SyncType.Model);
		_trackingName = "SuperMonkeyBonus3d";
		_trackingVal1 = _goalMultipliers[_goal];
		_minigameBetSize = bet;
	}

	protected override void AfterShow()
	{
		base.AfterShow();
		// Without a ball or a goal transform the game finishes at once.
		if (_ball != null && _goal < _goals.Length && _goals[_goal] != null)
		{
			_ball.DOMove(_goals[_goal].position, _rollTime).SetEase(Ease.InQuad).OnComplete(Finish);
		}
		else
		{
			Finish();
		}
	}

	private void Finish()
	{
		TextBoxProxy.SafeSetText(_winText, ((double)_totalWinnings).ToString("N0"));
		StartCoroutine(EndGame(_endDelay));
	}
}
