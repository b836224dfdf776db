/*
 * Holds the card catalogue and the tuning tables behind card drops, and creates card views and
 * prize objects. Awake registers the static instance and subscribes to tuning data. When that data
 * arrives, OnTuningDataLoaded parses the drop weights, unlock levels, coin amounts and loot
 * tables, then LoadDeck builds the card list. The query and prize methods read _allCards and
 * _lootTuning, so they depend on that callback having run first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CardManagerOLD : MonoBehaviour
{
    public CardView _cardPrefab;
    public CardPrize _cardPrizePrefab;

    public Sprite[] _cardFrontBgs;

    private CollectableCardOLD[] _allCards;
    private LootTuning[] _lootTuning;

    /// <summary>
    /// Set in Awake. A second instance only logs an error and then replaces the first.
    /// </summary>
    public static CardManagerOLD instance;

    /// <summary>
    /// One row per line of tuning text, each row split on tabs. The parser expects four lines.
    /// </summary>
    public int[][] _unlockLevels { get; private set; }
    public double[][] _coinAmounts { get; private set; }
    public int[] _dropWeights { get; private set; }

    void Awake()
    {
        if (instance != null)
        {
            FC.Debug.LogError("CardManagerOLD: error: more than one instance");
        }
        instance = this;

        TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);
    }

    /// <summary>
    /// Each table is split on newlines with empty entries removed, so blank lines don't count
    /// toward the expected four. A wrong line count is only logged, and parsing goes on with
    /// whatever lines were read.
    /// </summary>
    private void OnTuningDataLoaded(TuningData tuningData)
    {
        // Tuning - parse card drop weights
        var data = tuningData.cdw.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
        if (data.Length != 4)
        {
            FC.Debug.LogError("CollectableCardOLD.SetupTuning: invalid card drop data");
        }
        _dropWeights = data.Select(int.Parse).ToArray();

        // Tuning - parse card/rarity upgrades
        data = tuningData.clu.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
        if (data.Length != 4)
        {
            FC.Debug.LogError("CollectableCardOLD.SetupTuning: invalid upgrade data");
        }
        _unlockLevels = data.Select(line => line.Split(HelperMethods.SPLIT_TAB, System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray()).ToArray();

        data = tuningData.cca.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
        if (data.Length != 4)
        {
            FC.Debug.LogError("CollectableCardOLD.SetupTuning: invalid coin data");
        }
        // Invariant culture keeps '.' as the decimal separator, so a row "2.5\t10" parses to {2.5,
        // 10} whatever the device locale.
        _coinAmounts = data.Select(line => line.Split(HelperMethods.SPLIT_TAB, System.StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();

        // Tuning - parse lootTuning
        _lootTuning = tuningData.cdd.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries).Select(LootTuning.Parse).ToArray();

        LoadDeck(tuningData.cl);
    }

    /// <summary>
    /// Skips lines that start with '#' and drops lines that CollectableCardOLD.Parse returns null
    /// for. Card order follows the remaining lines.
    /// </summary>
    private void LoadDeck(string data)
    {
        var allCards = new List<CollectableCardOLD>();
        foreach (var line in data.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries))
        {
            if (line.StartsWith("#")) { continue; }

            var newCard = CollectableCardOLD.Parse(line);
            if (newCard != null)
            {
                allCards.Add(newCard);
            }
        }

        _allCards = allCards.ToArray();

        // On devices that aren't slow, this requests the front sprite for every non-starter card
        // that isn't downloaded yet.
        if (!Brain._slowDevice) //slow devices don't download at start
        {
            for (int i = 0; i < _allCards.Length; ++i)
            {
                var card = _allCards[i];
                if (!card._isStarter && !card.IsCardDownloaded())
                {
                    card.RequestFrontSprite(null);
                }
            }
        }
    }

    /// <summary>
    /// Returns only cards whose GetLevel is above zero, in a new array on each call.
    /// </summary>
    public CollectableCardOLD[] GetAvailableCards()
    {
        return _allCards.Where(c => c.GetLevel() > 0).ToArray();
    }

    public CollectableCardOLD[] GetAllCards()
    {
        return _allCards;
    }

    /// <summary>
    /// With int bounds, Random.Range excludes the max, so the index falls in 0..Length-1. The call
    /// needs at least one available card, because an empty array leaves nothing to index.
    /// </summary>
    public CollectableCardOLD GetRandomAvailableCard()
    {
        var availableCards = GetAvailableCards();
        return availableCards[Random.Range(0, availableCards.Length)];
    }

    public CollectableCardOLD[] GetCardsOfRarity(CollectableCardOLD.Rarity rarity)
    {
        return _allCards.Where(c => c._rarity == rarity).ToArray();
    }

    public CardPrize[] CreatePrizes(Transform parent, Quest quest)
    {
        return CreatePrizes(parent, quest._starIndex);
    }

    /// <summary>
    /// Walks the chest's drops in order and picks distinct cards of each drop's rarity. The i-th
    /// pick of a drop gets drop._numCards[i] as its amount. Prizes from all drops go into one flat
    /// array, in drop order.
    /// </summary>
    public CardPrize[] CreatePrizes(Transform parent, int chestIndex)
    {
        var prizes = new List<CardPrize>();
        var dropDatas = _lootTuning[chestIndex].GetDrops();
        foreach (var drop in dropDatas)
        {
            var cards = GetCardsOfRarity(drop._rarity);
            var pickedCards = new List<int>();
            for (int i = 0; i < drop._numCards.Count && pickedCards.Count < cards.Length; ++i)
            {
                // Redraws until it finds an unpicked index, so each drop gets distinct cards. If a
                // drop asks for more cards than its rarity has, it stops once all are picked.
                var cardIndex = Random.Range(0, cards.Length);
                if (pickedCards.Contains(cardIndex))
                {
                    i--;
                    continue;
                }
                else
                {
                    pickedCards.Add(cardIndex);
                    var prize = Instantiate(_cardPrizePrefab);
                    prize.Init(parent, cards[cardIndex], drop._numCards[i]);
                    prizes.Add(prize);
                }
            }
        }

        return prizes.ToArray();
    }

    public CardView CreateInstance()
    {
        return Instantiate<CardView>(_cardPrefab);
    }
}
