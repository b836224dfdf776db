
/// <summary>
/// Emits a custom flow event with the configured Arg from ShouldRun and then returns false, so the
/// event fires on each check and the step never blocks the spin.
/// </summary>
public class EventFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members
	/// <summary>
	/// Payload of the event: a name plus an int, a float and a string value.
	/// </summary>
	[System.Serializable]
	public class Arg
	{
		public string _name;
		public int _int;
		public float _float;
		public string _string;
	}

	[System.Serializable]
	public class Settings
	{
		public Arg _arg = new Arg();
	}

	public Settings _settings = new Settings();
	public SlotMachine _slotMachine { get; set; }
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
	}

	public override bool ShouldRun()
	{
		_slotMachine.EmitCustomFlowEvent(_settings._arg);
		return false;
	}
	#endregion
}
