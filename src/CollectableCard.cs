using System;

/// <summary>
/// One trophy card. _number is the card's number as text (the key of the player's collected
/// cards); _stars is both its rarity (1 most common) and what a spare copy is worth when
/// recycled. Parsed from one tab-separated tuning row: number, name, stars, trophy number.
/// </summary>
public class CollectableCard
{
	public string _number;
	public string _name;
	public int _stars;
	public int _trophyNumber;

	public int Number
	{
		get { return int.Parse(_number); }
	}

	/// <summary>
	/// The downloaded picture of the card.
	/// </summary>
	public string FullFileName
	{
		get { return string.Format("{0}card_{1}.png", Trophy.FOLDER, _number); }
	}

	private CollectableCard() {}

	public static CollectableCard Parse(string line)
	{
		try
		{
			var tokens = line.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			return new CollectableCard
			{
				_number = int.Parse(tokens[0]).ToString(),
				_name = tokens[1],
				_stars = int.Parse(tokens[2]),
				_trophyNumber = int.Parse(tokens[3]),
			};
		}
		catch (Exception e)
		{
			FC.Debug.LogError("CollectableCard.Parse error: " + e.Message + ", data: " + line);
			return null;
		}
	}
}
