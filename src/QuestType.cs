/// <summary>
/// Quest type values as other systems compare them against Quest._type.
/// </summary>
public static class QuestType
{
	public const Quest.Type None = Quest.Type.None;
}
