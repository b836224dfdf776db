/*
 * Hands respins to the Dragons Pearl view and waits on its DoRespins enumerator when the view asks
 * for a respin.
 */
using System.Collections;

public class DragonsPearlRespinFlow : FlowMechanics
{
	#region Private Members

	DragonsPearlMechanicView _mechanicView;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);

		_mechanicView = SlotMachine.instance.GetMechanicsView<DragonsPearlMechanicView>();
	}

	public override bool ShouldRun()
	{
		// The simulator skips the respin step entirely.
		if (SlotMachine.instance._gameplaySimulator)
		{
			return false;
		}
		return _mechanicView.ShouldDoRespin();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return _mechanicView.DoRespins();
	}
	#endregion
}
