/*
 * Hands respins to the insta-pay respins view: the view decides in ShouldRun whether to respin,
 * and ReelsHaveStopped waits for its DoRespins enumerator.
 */
using System.Collections;

public class CustomInstaPayRespinsFlow : FlowMechanics
{
	#region Private Members

	CustomInstaPayRespinsView _mechanicView;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);

		_mechanicView = SlotMachine.instance.GetMechanicsView<CustomInstaPayRespinsView>();
	}

	public override bool ShouldRun()
	{
		return _mechanicView.ShouldDoRespin();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return _mechanicView.DoRespins();
	}
	#endregion
}
