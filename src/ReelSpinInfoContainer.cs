/*
 * Holds the per-reel output of building a reel-spin list: one ReelSpinInfo list, a spin time and a
 * mid-spin outcome slot for each reel, plus times to check.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReelSpinInfoContainer
	{
		//internals
		public List<float> _timesToCheck;

		//outputs
		public List<RandomCutInfo> _randomCutInfos;
		public List<List<ReelSpinInfo>> _fullInfoLists = new List<List<ReelSpinInfo>>();
		public float[] _reelSpinTimes;
		public int[] _midSpinOutcomesSet;

		public ReelSpinInfoContainer(int numReels)
		{
			for (int i = 0; i < numReels; i++)
			{
				_fullInfoLists.Add(new List<ReelSpinInfo>());
			}
			
			_reelSpinTimes = new float[numReels];
			_midSpinOutcomesSet = new int[numReels];
		}

		/// <summary>
		/// Created lazily, so it is null until the first add; a time already present by exact float
		/// equality is not added again.
		/// </summary>
		public void AddTimeToCheck(float timeToCheck)
		{
			if (_timesToCheck == null)
			{
				_timesToCheck = new List<float>();
			}

			bool gotMatchingTimeToCheck = false;
			for (int i = 0, iLength = _timesToCheck.Count; i < iLength; i++)
			{
				if (_timesToCheck[i] == timeToCheck)
				{
					gotMatchingTimeToCheck = true;
					break;
				}
			}

			if (!gotMatchingTimeToCheck)
			{
				_timesToCheck.Add(timeToCheck);
			}
		}
		
		/// <summary>
		/// Rebuilds the info lists and zeroes spin times but keeps the array lengths from
		/// construction, _midSpinOutcomesSet and _randomCutInfos.
		/// </summary>
		public void Reset(int numReels)
		{
			_fullInfoLists = new List<List<ReelSpinInfo>>();
			for (int i = 0; i < numReels; i++)
			{
				_fullInfoLists.Add(new List<ReelSpinInfo>());
			}

			_timesToCheck = null;

			for (int i = 0, iLength = _reelSpinTimes.Length; i < iLength; i++)
			{
				_reelSpinTimes[i] = 0f;
			}
		}
		
	}
