/*
 * Turns one tab-separated tuning line into loot rules and rolls card drops from them. `GetDrops`
 * draws each card's rarity from the card manager's weights, then raises the Rare and Epic counts
 * to their minimums by taking cards from Common. It then splits stacks with `DropData.TrySplit`
 * until the number of stacks reaches a random target between the unique-card bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class LootTuning
{
    public class DropData
    {
        public CollectableCardOLD.Rarity _rarity;
        public List<int> _numCards;

        /// <summary>
        /// Acts only on a single-stack drop, so each drop splits at most once. It moves a random
        /// 1..n-1 cards into a new stack; for example 5 cards can become {2, 3}. A stack of 1 card
        /// cannot split.
        /// </summary>
        public bool TrySplit()
        {
            if (_numCards.Count >= 2) return false;
            
            int which = UnityEngine.Random.Range(0, _numCards.Count);
            if (_numCards[which] > 1)
            {
                int newCount = UnityEngine.Random.Range(1, _numCards[which]);
                _numCards[which] -= newCount;
                _numCards.Add(newCount);

                return true;
            }
            return false;
        }
    }

    public int _numCards;
    public int _minRare;
    public int _minEpic;
    public int _minUniqueCards;
    public int _maxUniqueCards;

    /// <summary>
    /// Private, so `Parse` is the only way to build an instance.
    /// </summary>
    private LootTuning()
    {
    }

    // numCards, minRare, minEpic, minUniqueCards, maxUniqueCards
    public static LootTuning Parse(string data)
    {
        // Needs five tab-separated integers. A bad number or fewer than five fields throws; the
        // error is logged and null is returned.
        try
        {
            var s = data.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
            int[] ints = s.Select(int.Parse).ToArray();
            return new LootTuning
            {
                _numCards = ints[0],
                _minRare = ints[1],
                _minEpic = ints[2],
                _minUniqueCards = ints[3],
                _maxUniqueCards = ints[4]
            };
        }
        catch (Exception e)
        {
            Debug.LogError("LootTuning.Parse error: " + e.Message + ", data: " + data);
            return null;
        }
    }

    public DropData[] GetDrops()
    {
        var counts = new Dictionary<CollectableCardOLD.Rarity, int>();
        for (int i = 0; i < 4; i++)
        {
            counts.Add((CollectableCardOLD.Rarity)i, 0);
        }

        var dropWeights = CardManagerOLD.instance._dropWeights;
        
        for (int i = 0; i < _numCards; i++)
        {
            // Weighted draw. Example: weights {60, 30, 10} and a roll of 75 skip 60 (leaving 15),
            // and 15 < 30 picks rarity 1.
            int drop = UnityEngine.Random.Range(0, dropWeights.Sum());
            for (int j = 0; j < dropWeights.Length; j++)
            {
                int w = dropWeights[j];
                if (drop < w)
                {
                    var rarity = (CollectableCardOLD.Rarity) j;
                    counts[rarity]++;
                    break;
                }

                drop -= w;
            }
        }

        // apply min requirements, put lower cards in higher tiers
        int toMove = _minRare - counts[CollectableCardOLD.Rarity.Rare];
        // Any shortfall in Rare, then in Epic, is taken from the Common count. The total number of
        // cards stays `_numCards`.
        if (toMove > 0)
        {
            counts[CollectableCardOLD.Rarity.Common] -= toMove;
            counts[CollectableCardOLD.Rarity.Rare] += toMove;
        }
        toMove = _minEpic - counts[CollectableCardOLD.Rarity.Epic];
        if (toMove > 0)
        {
            counts[CollectableCardOLD.Rarity.Common] -= toMove;
            counts[CollectableCardOLD.Rarity.Epic] += toMove;
        }

        var drops = new List<DropData>();
        foreach (var kv in counts)
        {
            // Rarities with no cards make no drop.
            if (kv.Value > 0)
            {
                var dropData = new DropData()
                {
                    _numCards = new List<int> {kv.Value},
                    _rarity = kv.Key
                };
                drops.Add(dropData);
            }
        }

        // split drops until we reach the wanted number of unique card stacks
        int extra = UnityEngine.Random.Range(_minUniqueCards, _maxUniqueCards + 1);
        while (drops.Sum(d => d._numCards.Count) < extra)
        {
            int index = UnityEngine.Random.Range(0, drops.Count);
            drops[index].TrySplit();
        }
        
        return drops.ToArray();
    }
}
