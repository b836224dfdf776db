/// <summary>
/// A cut in a reel's spin: at _time seconds into the spin the reel jumps to strip position
/// _position, so the symbols that pass the window do not give the result away.
/// </summary>
public class RandomCutInfo
{
	public int _reel;
	public float _time;
	public int _position;

	public RandomCutInfo(int reel, float time, int position)
	{
		_reel = reel;
		_time = time;
		_position = position;
	}
}
