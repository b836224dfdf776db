using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simulated slots party: a few made-up players sit with the player, now and then hand the
/// player a reward, and join or leave. Each happening is announced in a banner, one at a time.
/// </summary>
public class FakeSocialSlotsParty : MonoBehaviour
{
	public static FakeSocialSlotsParty _instance;

	public TextBoxProxy _bannerText;
	public GameObject _banner;
	public float _bannerTime = 2.5f;
	public string[] _playerNames = { "Alex", "Sam", "Jordan", "Casey", "Robin", "Taylor", "Morgan", "Jamie" };
	public int _partySize = 4;
	public float _minRewardSeconds = 45f;
	public float _maxRewardSeconds = 120f;
	public float _minLeaveJoinSeconds = 90f;
	public float _maxLeaveJoinSeconds = 240f;

	public PartyModel _model { get; private set; }

	private readonly Queue<string> _bannerQueue = new Queue<string>();
	private float _bannerHideTime;

	/// <summary>
	/// The party's players and their timers. Timers are in Time.time seconds; AddTimeToPlayerTimers
	/// pushes them back while the party is paused.
	/// </summary>
	public class PartyModel
	{
		public event Action<int> OnPlayerGiveReward;
		public event Action<string> OnPlayerJoined;
		public event Action<string> OnPlayerLeft;

		public readonly List<string> _players = new List<string>();
		private readonly List<float> _nextRewardTimes = new List<float>();
		private float _nextLeaveJoinTime;
		private readonly string[] _names;
		private readonly float _minReward;
		private readonly float _maxReward;
		private readonly float _minLeaveJoin;
		private readonly float _maxLeaveJoin;

		public PartyModel(string[] names, int partySize, float minReward, float maxReward, float minLeaveJoin, float maxLeaveJoin)
		{
			_names = names;
			_minReward = minReward;
			_maxReward = maxReward;
			_minLeaveJoin = minLeaveJoin;
			_maxLeaveJoin = maxLeaveJoin;
			for (int i = 0; i < partySize && i < names.Length; i++)
			{
				_players.Add(names[i]);
				_nextRewardTimes.Add(NextRewardTime());
			}
			_nextLeaveJoinTime = Time.time + UnityEngine.Random.Range(_minLeaveJoin, _maxLeaveJoin);
		}

		private float NextRewardTime()
		{
			return Time.time + UnityEngine.Random.Range(_minReward, _maxReward);
		}

		public void CheckForRewards()
		{
			for (int i = 0; i < _players.Count; i++)
			{
				if (Time.time >= _nextRewardTimes[i])
				{
					_nextRewardTimes[i] = NextRewardTime();
					GiveReward(i);
				}
			}
		}

		public void ForceReward()
		{
			if (_players.Count == 0)
			{
				return;
			}
			int idx = UnityEngine.Random.Range(0, _players.Count);
			_nextRewardTimes[idx] = NextRewardTime();
			GiveReward(idx);
		}

		private void GiveReward(int playerIdx)
		{
			if (OnPlayerGiveReward != null)
			{
				OnPlayerGiveReward(playerIdx);
			}
		}

		/// <summary>
		/// After a bonus game every player starts a fresh wait, so no reward lands right away.
		/// </summary>
		public void ResetRewardTimes()
		{
			for (int i = 0; i < _nextRewardTimes.Count; i++)
			{
				_nextRewardTimes[i] = NextRewardTime();
			}
		}

		public void AddTimeToPlayerTimers(float seconds)
		{
			for (int i = 0; i < _nextRewardTimes.Count; i++)
			{
				_nextRewardTimes[i] += seconds;
			}
			_nextLeaveJoinTime += seconds;
		}

		/// <summary>
		/// Now and then one player leaves and someone not at the table takes the seat.
		/// </summary>
		public void CheckForPartyLeaveJoin()
		{
			if (Time.time < _nextLeaveJoinTime || _players.Count == 0)
			{
				return;
			}
			_nextLeaveJoinTime = Time.time + UnityEngine.Random.Range(_minLeaveJoin, _maxLeaveJoin);

			var free = new List<string>();
			for (int i = 0; i < _names.Length; i++)
			{
				if (!_players.Contains(_names[i]))
				{
					free.Add(_names[i]);
				}
			}
			if (free.Count == 0)
			{
				return;
			}

			int seat = UnityEngine.Random.Range(0, _players.Count);
			string leaving = _players[seat];
			string joining = free[UnityEngine.Random.Range(0, free.Count)];
			_players[seat] = joining;
			_nextRewardTimes[seat] = NextRewardTime();
			if (OnPlayerLeft != null)
			{
				OnPlayerLeft(leaving);
			}
			if (OnPlayerJoined != null)
			{
				OnPlayerJoined(joining);
			}
		}
	}

	void Awake()
	{
		_instance = this;
		_model = new PartyModel(_playerNames, _partySize, _minRewardSeconds, _maxRewardSeconds, _minLeaveJoinSeconds, _maxLeaveJoinSeconds);
		_model.OnPlayerGiveReward += idx => _bannerQueue.Enqueue(_model._players[idx] + " sent you a reward!");
		_model.OnPlayerJoined += playerName => _bannerQueue.Enqueue(playerName + " joined the party!");
		_model.OnPlayerLeft += playerName => _bannerQueue.Enqueue(playerName + " left the party.");
		if (_banner != null)
		{
			_banner.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Shows the next queued banner once the current one has had its time.
	/// </summary>
	public void ProcessBannerQueue()
	{
		if (_banner == null || Time.time < _bannerHideTime)
		{
			return;
		}
		if (_bannerQueue.Count == 0)
		{
			_banner.SetActive(false);
			return;
		}
		if (_bannerText != null)
		{
			_bannerText.text = _bannerQueue.Dequeue();
		}
		else
		{
			_bannerQueue.Dequeue();
		}
		_banner.SetActive(true);
		_bannerHideTime = Time.time + _bannerTime;
	}

	/// <summary>
	/// When the party has filled the bonus while the player sits idle, a spin is made so the bonus
	/// game starts without waiting for the player.
	/// </summary>
	public void StartBonusGameWhileIdleImmediately()
	{
		var slot = SlotMachine.instance;
		if (slot == null || slot._state != SlotMachine.State.Idle || slot._inBonusGame)
		{
			return;
		}
		slot.SpinReels(false);
	}
}
