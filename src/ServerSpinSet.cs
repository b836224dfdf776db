using System.Collections.Generic;

/// <summary>
/// The spins of one theme (or of its feature or bonus set) as they are dealt: _idx is the index
/// of the next spin of the list and _spin the spin being played. A spin with a chained _nextSpin
/// deals that one next, so free spins and respins follow the spin that started them. The number
/// of paid spins played in the theme is kept in the save (_themeSpin[0]).
/// </summary>
public class ServerSpinSet
{
	private string _themeId;
	private ServerSpinsManager.ServerSpinsType _type;
	public SlotMachineThemeConfig _themeConfig;

	public List<ServerSpin> _spins = new List<ServerSpin>();
	public ServerSpin _spin;
	public int _idx;

	/// <summary>
	/// The save's counters for the theme; [0] is the number of paid spins played in it.
	/// </summary>
	public int[] _themeSpin;

	public ServerSpinSet(PersistedData pd, string themeId, ServerSpinsManager.ServerSpinsType type)
	{
		_themeId = themeId;
		_type = type;
		if (pd.themeSpins == null)
		{
			pd.themeSpins = new Dictionary<string, int[]>();
		}
		if (!pd.themeSpins.TryGetValue(themeId, out _themeSpin) || _themeSpin == null || _themeSpin.Length == 0)
		{
			_themeSpin = new int[1];
			pd.themeSpins[themeId] = _themeSpin;
		}
	}

	public int _cnt
	{
		get { return _spins.Count; }
	}

	public void SetSpins(List<ServerSpin> spins)
	{
		_spins = spins ?? new List<ServerSpin>();
		Renumber();
	}

	private void Renumber()
	{
		for (int i = 0; i < _spins.Count; i++)
		{
			_spins[i]._idx = i;
		}
	}

	/// <summary>
	/// The next NextSpin deals the spin at index.
	/// </summary>
	public void SetIndex(int index)
	{
		_idx = index;
		_spin = null;
	}

	public int AvailableSpins()
	{
		return _cnt - _idx;
	}

	public ServerSpin GetSpinAtIndex(int index)
	{
		return index >= 0 && index < _spins.Count ? _spins[index] : null;
	}

	/// <summary>
	/// True while the spin being played still has chained spins to deal.
	/// </summary>
	public bool InSpinSequence()
	{
		return _spin != null && _spin._nextSpin != null;
	}

	public bool IsFtueSpin()
	{
		return _spin != null && _spin._specialSpinTag == ServerSpin.SpecialSpinTag.Ftue;
	}

	/// <summary>
	/// Deals the next spin: the chained one while a sequence runs (unless paidOnly), otherwise the
	/// next spin of the list, skipping non-paid spins when paidOnly.
	/// </summary>
	public void NextSpin(bool paidOnly)
	{
		if (!paidOnly && _spin != null && _spin._nextSpin != null)
		{
			_spin = _spin._nextSpin;
			return;
		}

		while (_idx < _spins.Count)
		{
			ServerSpin spin = _spins[_idx++];
			if (paidOnly && !spin._paidSpin)
			{
				continue;
			}
			_spin = spin;
			if (spin._paidSpin)
			{
				_themeSpin[0]++;
			}
			return;
		}

		_spin = null;
		FC.Debug.LogWarning("ServerSpinSet.NextSpin: no spins left for " + _themeId);
	}

	/// <summary>
	/// Index of the first spin from the next one on with the tag, or -1.
	/// </summary>
	public int FindSpin(ServerSpin.SpecialSpinTag tag)
	{
		for (int i = _idx; i < _spins.Count; i++)
		{
			if (_spins[i]._specialSpinTag == tag)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Puts a spin from another set in the list and plays it now; the spin that was next stays
	/// next.
	/// </summary>
	public void InsertSpin(ServerSpin spin)
	{
		int index = UnityEngine.Mathf.Clamp(_idx, 0, _spins.Count);
		_spins.Insert(index, spin);
		Renumber();
		_idx = index + 1;
		_spin = spin;
	}

	/// <summary>
	/// Puts a spin in the list so that the next NextSpin deals it.
	/// </summary>
	public void AddDebugSpin(ServerSpin spin)
	{
		if (spin == null)
		{
			return;
		}
		int index = UnityEngine.Mathf.Clamp(_idx, 0, _spins.Count);
		_spins.Insert(index, spin);
		Renumber();
		SetIndex(index);
	}

	public override string ToString()
	{
		return _themeId + " " + _idx + "/" + _cnt + " (" + _type + ") spin=" + (_spin == null ? "none" : _spin.ToString());
	}
}
