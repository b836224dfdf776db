/*
 * Tracks one-time progression milestones (spin counts, bet levels, XP levels, bonus games, machine
 * unlocks, first coin and promo purchases, first regular win) and stores the finished ones as ints
 * in a set owned by the persisted data. After data loads, Setup builds one TrackingItem per group,
 * skipping finished objectives, and subscribes each item's Track to its event source; SetReady
 * receives the action that detaches it. Completion actions upload ftue events and Adjust events.
 * CompleteObjective adds to the shared set and uploads an ftue event, rejecting duplicates; the
 * static helpers return false before an instance exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using com.adjust.sdk;
using DeltaDNA;

public class Tracking
{
	public List<TrackingItem> _objectiveTypes = new List<TrackingItem>();
	/// <summary>
	/// The same set object as data.completedObjectives, so additions here change the persisted data
	/// directly.
	/// </summary>
	public HashSet<int> _completedObjectives;	//int used instead of enum so we just serialize an int every time
	public Brain _brain;

	public static Tracking instance;

	/// <summary>
	/// Stores itself as the static instance; the completed set and the objectives exist only after
	/// the data-loaded callback runs.
	/// </summary>
	public Tracking(Brain brain)
	{
		instance = this;
		_brain = brain;
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoadedCb);
	}

	void OnDataLoadedCb(PersistedData data)
	{
		// With no saved set, a new one is stored back into the data so both refer to one set.
		if ( data.completedObjectives == null )
		{
			_completedObjectives = new HashSet<int>();
			data.completedObjectives = _completedObjectives;
		}
		else
		{
			_completedObjectives = data.completedObjectives;
		}

		Setup();
	}

	/// <summary>
	/// Runs on every data load. Existing items are destroyed and the list cleared first, then every
	/// group is rebuilt from the completed set. A group with no objectives left is neither
	/// subscribed nor kept.
	/// </summary>
	public void Setup()
	{
		for(int i = 0, max = _objectiveTypes.Count; i < max; i++)
		{
			TrackingItem ob = _objectiveTypes[i];
			ob.Destroy();
		}

		_objectiveTypes.Clear();

		TrackingItem spins = new TrackingItem();
		// The int passed with each objective is its amount in the group; spin groups use counts
		// from 1 to 300, while bet levels and machines start at 0.
		AddIntObjective(spins, TrackingObjective.Spin1, 1, ()=> {TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue){cnt = 1, mmpName = "spin_001"}, false); TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin1);});
		AddIntObjective(spins, TrackingObjective.Spin10, 10, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin10);});
		AddIntObjective(spins, TrackingObjective.Spin20, 20, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin20);});
		AddIntObjective(spins, TrackingObjective.Spin50, 50, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin50);});
		AddIntObjective(spins, TrackingObjective.Spin100, 100, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin100);});
		AddIntObjective(spins, TrackingObjective.Spin200, 200);
		AddIntObjective(spins, TrackingObjective.Spin300, 300);

		if ( spins.ObjectivesLeft > 0 )
		{
			spins.SetReady(()=>{_brain._slotMachineModel._onSlotMachineSpin -= spins.Track;});
			// Removing before adding keeps this handler subscribed once.
			_brain._slotMachineModel._onSlotMachineSpin -= spins.Track;
			_brain._slotMachineModel._onSlotMachineSpin += spins.Track;
			_objectiveTypes.Add(spins);
		}

		TrackingItem betLevels = new TrackingItem();
		AddIntObjective(betLevels, TrackingObjective.Bet1, 0, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel1);});
		AddIntObjective(betLevels, TrackingObjective.Bet2, 1, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel2);});
		AddIntObjective(betLevels, TrackingObjective.Bet3, 2, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel3);});
		AddIntObjective(betLevels, TrackingObjective.Bet4, 3, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel4);});
		AddIntObjective(betLevels, TrackingObjective.Bet5, 4, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel5);});

		if ( betLevels.ObjectivesLeft > 0 )
		{
			betLevels.SetReady(()=>{_brain._slotMachineModel._onBet -= betLevels.Track;});
			// Unlike the spin, bonus and win groups, this one and the level and machine groups add
			// without removing first.
			_brain._slotMachineModel._onBet += betLevels.Track;
			_objectiveTypes.Add(betLevels);
		}

		TrackingItem levelUps = new TrackingItem();
		AddIntObjective(levelUps, TrackingObjective.Level2, 2, ()=>{TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue){cnt = 1, mmpName = "level_002"}, false); TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level2);});
		AddIntObjective(levelUps, TrackingObjective.Level3, 3, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level3);});
		AddIntObjective(levelUps, TrackingObjective.Level5, 5, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level5);});
		AddIntObjective(levelUps, TrackingObjective.Level6, 6);
		AddIntObjective(levelUps, TrackingObjective.Level7, 7, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level7);});
		AddIntObjective(levelUps, TrackingObjective.Level8, 8, ()=> { });
		AddIntObjective(levelUps, TrackingObjective.Level9, 9);
		AddIntObjective(levelUps, TrackingObjective.Level10, 10, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level10);});
		AddIntObjective(levelUps, TrackingObjective.Level15, 15, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level15);});
		AddIntObjective(levelUps, TrackingObjective.Level20, 20, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level20);});

		if ( levelUps.ObjectivesLeft > 0 )
		{
			levelUps.SetReady(()=>{_brain._xp._onLevelIncreased -= levelUps.Track;});
			_brain._xp._onLevelIncreased += levelUps.Track;
			_objectiveTypes.Add(levelUps);
		}

		TrackingItem bonusGames = new TrackingItem();
		AddIntObjective(bonusGames, TrackingObjective.BonusGame1, 1);
		AddIntObjective(bonusGames, TrackingObjective.BonusGame3, 3);
		AddIntObjective(bonusGames, TrackingObjective.BonusGame5, 5);
		AddIntObjective(bonusGames, TrackingObjective.BonusGame10, 10);

		if ( bonusGames.ObjectivesLeft > 0 )
		{
			bonusGames.SetReady(()=>{_brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;});
			_brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;
			_brain._slotMachineModel._onBonusGamePlayed += bonusGames.Track;
			_objectiveTypes.Add(bonusGames);
		}

		TrackingItem slotMachines = new TrackingItem();
		AddIntObjective(slotMachines, TrackingObjective.SlotMachine1, 0); // never sends an event, just used for counting
		AddIntObjective(slotMachines, TrackingObjective.SlotMachine2, 1, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.machine2);
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue){cnt = 1, mmpName = "machine_unlock_01"}, false);});
		AddIntObjective(slotMachines, TrackingObjective.SlotMachine3, 2, ()=>{TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.machine3);});
		AddIntObjective(slotMachines, TrackingObjective.SlotMachine4, 3);

		if ( slotMachines.ObjectivesLeft > 0 )
		{
			slotMachines.SetReady(()=>{KeyManager.OnMachineUnlock -= slotMachines.Track;});
			KeyManager.OnMachineUnlock += slotMachines.Track;
			_objectiveTypes.Add(slotMachines);
		}

		TrackingItem boughtCoins = new TrackingItem();
		AddIntObjective(boughtCoins, TrackingObjective.BoughtCoins, 1);

		if ( boughtCoins.ObjectivesLeft > 0 )
		{
			boughtCoins.SetReady(()=>{IapManager._onCoinSkuBought = null;});
			// Assigned rather than added, so it replaces any handler already there; the ready
			// action sets it back to null.
			IapManager._onCoinSkuBought = boughtCoins.Track;
			_objectiveTypes.Add(boughtCoins); 
		}

		TrackingItem boughtPromo = new TrackingItem();
		AddIntObjective(boughtPromo, TrackingObjective.BoughtPromo, 1);

		if ( boughtPromo.ObjectivesLeft > 0 )
		{
			boughtPromo.SetReady(()=>{IapManager._onPromoSkuBought = null;});
			IapManager._onPromoSkuBought = boughtPromo.Track;
			_objectiveTypes.Add(boughtPromo); 
		}

		TrackingItem regularWins = new TrackingItem();
		AddIntObjective(regularWins, TrackingObjective.Win1, 1);

		if ( regularWins.ObjectivesLeft > 0 )
		{
			regularWins.SetReady(()=>{_brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;});
			_brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;
			_brain._slotMachineModel._onSlotMachineWinRegular += regularWins.Track;
			_objectiveTypes.Add(regularWins);
		}
	}

	/// <summary>
	/// Objectives already in the completed set are never added, so finished milestones cannot fire
	/// their actions again.
	/// </summary>
	private void AddIntObjective(TrackingItem ti, TrackingObjective objective, int amt, Action completeObjectiveFunc = null)
	{
		if (!_completedObjectives.Contains((int)objective))
		{
			ti.AddIntItem(objective, amt, completeObjectiveFunc);
		}

	}

	private void AddFloatObjective(TrackingItem ti, TrackingObjective objective, float amt, Action completeObjectiveFunc = null)
	{
		if (!_completedObjectives.Contains((int)objective))
		{
			ti.AddFloatItem(objective, amt, completeObjectiveFunc);
		}

	}

	public static bool IsObjectiveComplete(TrackingObjective objective)
	{
		return instance == null ? false : instance._completedObjectives.Contains((int)objective);
	}

	public static bool CompleteObjective(TrackingObjective objective, double coin_source = 0)
	{
		return instance == null ? false : instance.CompleteObjectiveFunc(objective, coin_source);
	}

	public bool CompleteObjectiveFunc(TrackingObjective objective, double coin_source = 0)
	{
		// A duplicate returns false after logging, with no upload.
		if (_completedObjectives.Contains((int)objective))
		{
			ZENLANIX.Debug.Log("tried to CompleteObjective, but already complete: " + objective);
			return false ; // already complete
		}

		ZENLANIX.Debug.Log("CompleteObjective: " + objective);
		_completedObjectives.Add((int)objective);
		// The ftue event carries the current machine name in sub3, the objective name in sub6, and
		// any coin amount truncated to an unsigned integer.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue)
		{
			sub3 = HelperMethods.CurrentSlotMachineName, // Hard coded in the old tracking system
			sub6 = objective.ToString(),
			cnt = 1,
			coin_source = (UInt64)coin_source,
		});
		return true;
	}

	/// <summary>
	/// Calls are dropped unless the ADJUST symbol is defined. With it, a missing or empty token
	/// skips both uploads; otherwise an Adjust event and a DeltaDNA event named after the index are
	/// sent, the latter with the bank and level.
	/// </summary>
	[System.Diagnostics.Conditional("ADJUST")]
	public static void TryUploadAdjustEvent(AdjustExtension.EventTokenIndex ev)
	{
		var token = AdjustExtension.GetAdjustToken(ev);
		if (string.IsNullOrEmpty(token) == false)
		{
			var event_ = new AdjustEvent(token);

			Adjust.trackEvent(event_);

			DDNA.Instance.RecordEvent(new DeltaDNA.GameEvent(ev.ToString())
				.AddParam("playerBank", (double)DataPersister.instance._data.numCoins)
				.AddParam("playerLevel", (int)DataPersister.instance._data.xpLevel)
			);
		}
	}

	[System.Diagnostics.Conditional("APPSFLYER")]
	public static void TryUploadAppsFlyerEvent(string name)
	{
	}
}
