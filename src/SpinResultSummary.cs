using System.Collections.Generic;

/// <summary>
/// Totals of one spin: the payout in coins, what was won besides coins (free spins, mini-game
/// plays, special spins, bonus XP) and values mechanics attach to the spin by key.
/// </summary>
public class SpinResultSummary
{
	public SlotMachineModel.SpinType _spinType;

	/// <summary>
	/// Coins won by the spin (payouts times the bet).
	/// </summary>
	public double _totalPayout;

	/// <summary>
	/// The part of _totalPayout that the big-win check leaves out.
	/// </summary>
	public double _bigWinIgnoredPayout;

	/// <summary>
	/// The payout of the spin that started free spins, moved here when free-spin mode begins.
	/// </summary>
	public double _freeSpinCarryOver;

	public double _totalXp;

	public double _tournamentPoints;

	public string _tournamentKey;

	/// <summary>
	/// Longest in-a-row count among paying results.
	/// </summary>
	public int _highestOak;

	public int _freeSpins;

	public List<PaylineResult> _freeSpinsPaylines = new List<PaylineResult>();

	public int _minigamePlays;

	public List<PaylineResult> _minigamePaylines = new List<PaylineResult>();

	public int _specialSpins;

	/// <summary>
	/// The Xp_Star result of the spin, or null.
	/// </summary>
	public PaylineResult _bonusXp;

	public bool[] _lockedReels;

	private Dictionary<string, object> _mechanicData = new Dictionary<string, object>();

	public SpinResultSummary()
	{
	}

	public SpinResultSummary(double totalPayout)
	{
		_totalPayout = totalPayout;
	}

	/// <summary>
	/// A coin win, free spins or a mini-game. Special spins alone do not count.
	/// </summary>
	public bool _containsAnyWin
	{
		get { return _totalPayout > 0 || _freeSpins > 0 || _minigamePlays > 0; }
	}

	public bool WonFreeSpins()
	{
		return _freeSpins > 0;
	}

	public bool WonAnyFeature()
	{
		return _freeSpins > 0 || _minigamePlays > 0 || _specialSpins > 0;
	}

	/// <summary>
	/// The payout as a multiple of the machine's last bet; 0 when no bet is known.
	/// </summary>
	public double GetWinRatio()
	{
		Brain brain = Brain.instance;
		if (brain == null || brain._slotMachineModel == null)
		{
			return 0;
		}
		double bet = brain._slotMachineModel._lastBetAmount;
		return bet > 0 ? _totalPayout / bet : 0;
	}

	public void SetMechanicData<T>(string key, T value)
	{
		_mechanicData[key] = value;
	}

	/// <summary>
	/// False, with the default value, when the key is missing or holds another type.
	/// </summary>
	public bool TryGetMechanicData<T>(string key, out T value)
	{
		object stored;
		if (_mechanicData.TryGetValue(key, out stored) && stored is T)
		{
			value = (T)stored;
			return true;
		}
		value = default(T);
		return false;
	}

	public T GetMechanicData<T>(string key)
	{
		T value;
		TryGetMechanicData(key, out value);
		return value;
	}
}
