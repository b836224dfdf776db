/// <summary>
/// The player's level-up state; made once by Brain.Init, it registers itself on the brain.
/// </summary>
public class LevelUpModel
{
	private readonly Brain _brain;

	public LevelUpModel(Brain brain)
	{
		_brain = brain;
		_brain._levelUpModel = this;
	}
}
