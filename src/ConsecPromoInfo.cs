/// <summary>
/// A daily-streak reward: the day of the streak the player has reached (1 = first day), how many
/// days the streak has, and the coins this day pays.
/// </summary>
public class ConsecPromoInfo
{
	public int _day;
	public int _numDays;
	public double _coinAmount;

	public ConsecPromoInfo() {}
}
