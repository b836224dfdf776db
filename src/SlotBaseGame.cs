/// <summary>
/// Older name of the slot machine's state: SpinState holds values of SlotMachine.State under their
/// former names, so code written against it compares with SlotMachine._state directly.
/// </summary>
public class SlotBaseGame
{
	public static class SpinState
	{
		public const SlotMachine.State IDLE = SlotMachine.State.Idle;
	}
}
