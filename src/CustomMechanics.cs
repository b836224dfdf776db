using UnityEngine;

/// <summary>
/// Base of every custom slot machine mechanic. The machine model finds the mechanics in the
/// theme's mechanics container, sorts them by executionOrder, calls Init(Brain) on all of them and
/// then LateInit, and calls Unload when the machine unloads or the mechanics are reloaded.
/// </summary>
public class CustomMechanics : MonoBehaviour
{
	/// <summary>
	/// Lower values initialise, and hook model events, before higher ones.
	/// </summary>
	public int executionOrder;

	public Brain _brain { get; private set; }

	public SlotMachineModel _model { get; private set; }

	/// <summary>
	/// Set by the mechanic when it fired on the current spin.
	/// </summary>
	public bool _triggered { get; protected set; }

	public void Init(Brain brain)
	{
		_brain = brain;
		_model = brain._slotMachineModel;
		_triggered = false;
		Init();
	}

	protected virtual void Init()
	{
	}

	public virtual void LateInit()
	{
	}

	public virtual void Unload()
	{
	}
}
