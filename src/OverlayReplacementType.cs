/// <summary>
/// Being 0, None is what default-initialised fields of this type hold.
/// </summary>
public enum OverlayReplacementType
{
	None,       // Use regular overlays
	Special,    // Use special overlays
	Payline,    // Use payline overlays
}
