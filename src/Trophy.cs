using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trophy of the trophy-card collection: it is complete once the player owns every card in
/// _requiredCards, and then pays _completionReward coins. Parsed from one tab-separated tuning
/// row: number, season, name, reward, art x, art y, comma separated card numbers.
/// </summary>
public class Trophy
{
	public const string FOLDER = "trophy-cards/";

	public int _number;
	public int _season;
	public string _trophyName;
	public double _completionReward;
	public Vector2 _artPosition;
	public List<int> _requiredCards = new List<int>();

	/// <summary>
	/// The downloaded picture of the trophy.
	/// </summary>
	public string FullFileName
	{
		get { return string.Format("{0}trophy_{1}.png", FOLDER, _number); }
	}

	private Trophy() {}

	public static Trophy Parse(string line)
	{
		try
		{
			var tokens = line.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			var trophy = new Trophy
			{
				_number = int.Parse(tokens[0]),
				_season = int.Parse(tokens[1]),
				_trophyName = tokens[2],
				_completionReward = double.Parse(tokens[3]),
				_artPosition = new Vector2(float.Parse(tokens[4]), float.Parse(tokens[5])),
			};
			foreach (var card in tokens[6].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				trophy._requiredCards.Add(int.Parse(card.Trim()));
			}
			return trophy;
		}
		catch (Exception e)
		{
			FC.Debug.LogError("Trophy.Parse error: " + e.Message + ", data: " + line);
			return null;
		}
	}
}
