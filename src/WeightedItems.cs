using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Items with weights for a weighted random choice: an item is drawn with the chance of its
/// weight in the total. Adding an item again adds to its weight; items at weight 0 or below are
/// never drawn.
/// </summary>
public class WeightedItems<T>
{
    public Dictionary<T, double> _items = new Dictionary<T, double>();

    string _name;
    double _lastRoll = -1d;
    double _lastTotal;
    T _lastItem;

    public WeightedItems()
    {
        _name = string.Empty;
    }

    public WeightedItems(string name)
    {
        _name = name;
    }

    public void Add(T item, double weight)
    {
        double current;
        if (_items.TryGetValue(item, out current))
        {
            _items[item] = current + weight;
        }
        else
        {
            _items.Add(item, weight);
        }
    }

    /// <summary>
    /// Draws an item (engine random). With nothing to draw it logs an error and returns default.
    /// </summary>
    public T GetRandomItem()
    {
        double total = 0d;
        foreach (KeyValuePair<T, double> kvp in _items)
        {
            if (kvp.Value > 0d)
            {
                total += kvp.Value;
            }
        }
        if (total <= 0d)
        {
            FC.Debug.LogError("WeightedItems(" + _name + ").GetRandomItem: no item has a weight above 0");
            return default(T);
        }

        double roll = UnityEngine.Random.value * total;
        if (roll >= total)
        {
            roll = 0d;
        }

        T chosen = default(T);
        double cumulative = 0d;
        foreach (KeyValuePair<T, double> kvp in _items)
        {
            if (kvp.Value <= 0d)
            {
                continue;
            }
            chosen = kvp.Key;
            cumulative += kvp.Value;
            if (roll < cumulative)
            {
                break;
            }
        }

        _lastRoll = roll;
        _lastTotal = total;
        _lastItem = chosen;
        return chosen;
    }

    /// <summary>
    /// The list's name, its weights and the last draw, for logs.
    /// </summary>
    public string GetDebugText()
    {
        List<string> weights = new List<string>();
        foreach (KeyValuePair<T, double> kvp in _items)
        {
            weights.Add(kvp.Key + ":" + kvp.Value.ToString(CultureInfo.InvariantCulture));
        }
        string last = _lastRoll < 0d
            ? "no draw yet"
            : "roll " + _lastRoll.ToString("0.###", CultureInfo.InvariantCulture) + " of " + _lastTotal.ToString(CultureInfo.InvariantCulture) + " -> " + _lastItem;
        return _name + " [" + string.Join(", ", weights.ToArray()) + "] " + last;
    }
}
