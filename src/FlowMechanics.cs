using System.Collections;
using UnityEngine;

/// <summary>
/// Base for one step run after the reels stop; the defaults block the sequence, always run and skip
/// bankroll.
/// </summary>
public class FlowMechanics : MonoBehaviour
{
	public int		executionOrder = 0;		// decides order for flow mechanics sequence

	public SlotMachineFlow _flow { get; protected set; }

	/// <summary>
	/// Subclasses return false to let the next step start before this one ends.
	/// </summary>
	public virtual bool _blocksFlow
	{
		get { return true; } // Set to make FlowSequence wait for this mechanics to finish before moving to next, 
							 // otherwise it runs in parallel with following mechanics
	}

	public virtual void Init(SlotMachineFlow flow)
	{
		_flow = flow;
	}

	public virtual void Unload()
	{}

	public virtual IEnumerator ReelsHaveStopped()
	{
		yield break;
	}

	/// <summary>
	/// Steps default to skipping bankroll runs; override to true to run there as well.
	/// </summary>
	public virtual bool _runDuringBankroll { get { return false; } }

	public virtual bool ShouldRun()
	{
		return true;
	}
}
