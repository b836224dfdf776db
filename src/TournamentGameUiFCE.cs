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

	private double _playerScore;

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
	/// Fills the rows from the top of the leaderboard; rows without a rank stay on "Loading".
	/// </summary>
	public void SetRanks(LeaderboardRank[] ranks)
	{
		if (ranks == null || _slots == null)
		{
			return;
		}
		for (int i = 0; i < _slots.Length && i < ranks.Length; i++)
		{
			if (_slots[i] == null)
			{
				continue;
			}
			_slots[i].SetData(ranks[i], i);
			if (ranks[i].IsCurrentPlayer())
			{
				_playerScore = ranks[i].s;
			}
		}
	}

	/// <summary>
	/// Adds points to the player's own row straight away, before the server's next answer.
	/// </summary>
	public void AddPlayerPoints(double points)
	{
		_playerScore += points;
		if (_slots == null)
		{
			return;
		}
		for (int i = 0; i < _slots.Length; i++)
		{
			if (_slots[i] != null && _slots[i].Data() != null && _slots[i].IsCurrentPlayer())
			{
				_slots[i].SetScore(_playerScore);
				return;
			}
		}
	}
}
