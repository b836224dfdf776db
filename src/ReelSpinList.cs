using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The reel spin sequences of a theme ("spin doctor" entries, chosen by name, by the server or
/// by their conditions) and the win ratios from which a win counts as big, mega and epic.
/// </summary>
public class ReelSpinList : ScriptableObject
{
	[Serializable]
	public class SpinDoctorEntry
	{
		public string _name;
		public ReelSpinSequence _sequence;

		/// <summary>
		/// The entry is picked for a spin when every block passes; an entry without conditions is
		/// only picked by name or by the server.
		/// </summary>
		public ReelSpinConditionBlock[] _conditions = new ReelSpinConditionBlock[0];
	}

	public List<SpinDoctorEntry> _spinDoctorList = new List<SpinDoctorEntry>();

	/// <summary>
	/// Used when no entry applies.
	/// </summary>
	public ReelSpinSequence _defaultSequence;

	public float _bigWinAmount = 10f;
	public float _megaWinAmount = 25f;
	public float _epicWinAmount = 50f;

	/// <summary>
	/// Win ratios above this get a random exclamation voice-over.
	/// </summary>
	public float _randomExclamationAmount = 3f;
}
