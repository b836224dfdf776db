/// <summary>
/// The brain's slot for the bonus game model (Brain._bonusModel).
/// </summary>
public class BonusModel
{
}
