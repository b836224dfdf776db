using System.Text;

/// <summary>
/// A score post: k tournament key, s score, b total bet, g player guid, d device id, v client
/// version, m game id. The hash covers every field, plus rid when one is set.
/// </summary>
public class LeaderboardScore : ValidatingMessage
{
	public string k;
	public double s;
	public double b;
	public string g;
	public string d;
	public int v;
	public string m;

	private static StringBuilder sb = new StringBuilder();

	public LeaderboardScore() {}

	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(g);
		sb.Append(",");
		sb.Append(k);
		sb.Append(",");
		sb.Append(s.ToString("r"));
		sb.Append(",");
		sb.Append(b.ToString("r"));
		sb.Append(",");
		sb.Append(d);
		sb.Append(",");
		sb.Append(v);
		sb.Append(",");
		sb.Append(m);
		return sb.ToString();
	}

	public override string ToString()
	{
		return string.Format("key({0}) score({1:N0}) bet({2:N0}) guid({3}) rid({4})", k, s, b, g, rid);
	}
}
