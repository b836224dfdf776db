namespace CustomObjects
{
	/// <summary>
	/// Where a test animation is parented when it is spawned.
	/// </summary>
	public enum TargetParent
	{
		Default,
		ReelsHolder,
		UiFront,
		UiBack,
		SlotMachine,
		Root,
	}
}
