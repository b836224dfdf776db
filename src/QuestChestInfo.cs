/*
 * Parses one tab-separated row into a read-only reward chest record, and View copies such a record
 * into optional UI text fields and chest visuals. Columns are read in this order: name, collect
 * time, gem cost, unlock level, coin text, gem reward, pinata points and optional extra text.
 * Parse logs any error and returns null instead of throwing.
 */
using System;
using System.Globalization;
using UnityEngine;

public class QuestChestInfo
{
    public int _id { get; private set; }
    public string _name { get; private set; }

    public string _coinRewardText { get; private set; }
    public string _extraRewardText { get; private set; }

    public int _gemCost { get; private set; }
    public int _gemReward { get; private set; }
    public int _pinataPoints { get; private set; }
    public int _unlockLevel { get; private set; }
    public float _collectTime { get; private set; }

	/// <summary>
	/// Private, so records come only from Parse.
	/// </summary>
	private QuestChestInfo() {}

    public static QuestChestInfo Parse(string data, int id)
    {
        try
        {
            var info = new QuestChestInfo();
            // Empty columns are dropped, so a blank cell shifts later values left; e.g. "A\t\t5"
            // gives only the tokens "A" and "5".
            var tokens = data.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);

            int index = 0;
            info._id = id;
            info._name = tokens[index++];
            // float.Parse uses the invariant culture; int.Parse uses the current culture.
            info._collectTime = float.Parse(tokens[index++], CultureInfo.InvariantCulture);
            info._gemCost = int.Parse(tokens[index++]);
            info._unlockLevel = int.Parse(tokens[index++]);
            info._coinRewardText = tokens[index++];
            info._gemReward = int.Parse(tokens[index++]);
            info._pinataPoints = int.Parse(tokens[index++]);
            // The extra text is an optional eighth column; without it the field stays null.
            if (index < tokens.Length)
            {
                info._extraRewardText = tokens[index++];
            }

            return info;
        }
        catch (Exception e)
        {
            FC.Debug.LogError("QuestChestInfo: error parsing: " + e.Message);
        }

        return null;
    }

    [Serializable]
    public class View
    {
        public TextBoxProxy _coins;
        public TextBoxProxy _gems;
        public TextBoxProxy _cards;
        public TextBoxProxy _extraText;
        public GameObject[] _chests;

        /// <summary>
        /// Each target is optional; null references are skipped.
        /// </summary>
        public void Fill(QuestChestInfo info)
        {
            if (_coins != null)
            {
                _coins.text = info._coinRewardText;
            }

            if (_gems != null)
            {
                _gems.text = info._gemReward.ToString("N0");
            }

            if (_cards != null)
            {
                _cards.text = info._pinataPoints.ToString("N0");
            }

            if (_extraText != null)
            {
                _extraText.text = info._extraRewardText;
            }

            if (_chests != null)
            {
                for (int i = 0, length = _chests.Length; i < length; i++)
                {
                    // Only the chest whose index equals the id is shown; e.g. id 1 of three shows
                    // only the second, and an id out of range hides all of them.
                    _chests[i].SetActive(i == info._id);
                }
            }
        }
    }
}
