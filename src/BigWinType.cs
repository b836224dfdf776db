/// <summary>
/// Three big win tiers, stored as 0, 1 and 2.
/// </summary>
public enum BigWinType
{
	Big = 0,
	Mega = 1,
	Epic = 2,
}
