using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hints shown on the loading cover, taken in random order and each shown once before any
/// repeats. The hints come from the shipped text resource (one per line) when the build has one,
/// otherwise from the built-in list.
/// </summary>
public class LoadingScreenHintManager : MonoBehaviour
{
    const string HINTS_RESOURCE = "LoadingHints";

    static readonly string[] DEFAULT_HINTS = new string[]
    {
        "Tip: Bigger bets level up faster!",
        "Tip: Collect your hourly bonus for free coins!",
        "Tip: Complete quests to unlock new rewards!",
        "Tip: Daily challenges reset every day - come back for more!",
        "Tip: Join tournaments to compete for big prizes!",
        "Tip: Free spins keep your bet from the spin that won them!",
    };

    readonly List<string> _hints = new List<string>();
    readonly List<string> _bag = new List<string>();

    void Awake()
    {
        TextAsset asset = Resources.Load<TextAsset>(HINTS_RESOURCE);
        if (asset != null)
        {
            foreach (string line in asset.text.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries))
            {
                string hint = line.Trim();
                if (hint.Length > 0)
                {
                    _hints.Add(hint);
                }
            }
        }
        if (_hints.Count == 0)
        {
            _hints.AddRange(DEFAULT_HINTS);
        }
    }

    public string GetHintString()
    {
        if (_hints.Count == 0)
        {
            Awake();
        }
        if (_bag.Count == 0)
        {
            _bag.AddRange(_hints);
            HelperMethods.Shuffle(_bag);
        }
        string hint = _bag[_bag.Count - 1];
        _bag.RemoveAt(_bag.Count - 1);
        return hint;
    }
}
