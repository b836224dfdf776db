/// <summary>
/// The tags a lobby card can carry.
/// </summary>
public class ThemeSelectorTags
{
	/// <summary>
	/// VIP tags are named "VIP" + the VIP level they belong to.
	/// </summary>
	public enum TagType
	{
		None,
		New,
		Hot,
		ComingSoon,
		VIPSilver,
		VIPGold,
		VIPPlatinum,
		VIPDiamond,
	}

	public static bool IsVipTag(TagType tagType)
	{
		return tagType.ToString().StartsWith("VIP");
	}
}
