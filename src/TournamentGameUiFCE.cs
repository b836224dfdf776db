using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tournament panel of a slot machine: the leaderboard rows under _tournamentParent for a
/// timed tournament, or _progressivePanel for a progressive one.
/// </summary>
public class TournamentGameUiFCE : MonoBehaviour
{
	public static TournamentGameUiFCE instance;

	public GameObject _progressivePanel;
	public Transform _tournamentParent;
	public TournamentSlotUi[] _slots;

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
	}

	/// <summary>
	/// Fills the rows from the top of the leaderboard; rows without a rank stay on "Loading". The
	/// player's row keeps the player and moves to the player's rank, as its score is the player's own.
	/// </summary>
	public void SetRanks(LeaderboardRank[] ranks)
	{
		if (ranks == null || _slots == null)
		{
			return;
		}
		List<TournamentSlotUi> rows = new List<TournamentSlotUi>(_slots);
		int playerRow = rows.FindIndex(s => s != null && s.Data() != null && s.IsCurrentPlayer());
		int playerRank = System.Array.FindIndex(ranks, r => r.IsCurrentPlayer());
		if (playerRow >= 0 && playerRank >= 0 && playerRank < rows.Count)
		{
			TournamentSlotUi row = rows[playerRow];
			rows.RemoveAt(playerRow);
			rows.Insert(playerRank, row);
		}
		for (int i = 0; i < rows.Count && i < ranks.Length; i++)
		{
			if (rows[i] == null)
			{
				continue;
			}
			rows[i].transform.SetSiblingIndex(i);
			rows[i].SetData(ranks[i], i);
		}
	}

	/// <summary>
	/// Shows the player's score (the one posted to the server) on the player's own row once the
	/// points are in, before the server's next answer.
	/// </summary>
	public void AddPlayerPoints(double points)
	{
		if (_slots == null)
		{
			return;
		}
		for (int i = 0; i < _slots.Length; i++)
		{
			if (_slots[i] != null && _slots[i].Data() != null && _slots[i].IsCurrentPlayer())
			{
				_slots[i].SetScore(TournamentDataManager.instance._model._lastUpdateScore);
				return;
			}
		}
	}
}
