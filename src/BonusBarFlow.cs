/*
 * Flow step that does no work. Init looks up the free-spin symbol reward view and model mechanics
 * and logs an error if either is missing, while ShouldRun returns false and ReelsHaveStopped ends
 * at once.
 */
using System.Collections;

public class BonusBarFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	#endregion

	#region Private Members
	UiManagerLights _uiLights;
	CustomFreeSpinSymbolRewardView _mechanicsView;
	CustomFreeSpinSymbolReward _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_uiLights = UiManagerLights.instance;
		_mechanicsView = _slotMachine.GetMechanicsView<CustomFreeSpinSymbolRewardView>();
		_mechanics = _slotMachine._model.GetCustomMechanics<CustomFreeSpinSymbolReward>();

		if (_mechanicsView == null || _mechanics == null)
		{
			FC.Debug.LogError("CustomFreeSpinSymbolRewardView: mechanics view not found.");
		}
	}

	public override void Unload()
	{
	}

	void Update()
	{
	}

	/// <summary>
	/// The step is declined on every check.
	/// </summary>
	public override bool ShouldRun()
	{
		return false;
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield break;
	}
	#endregion
}
