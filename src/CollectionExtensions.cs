/*
 * Eager helpers in the style of LINQ: every method walks its input at once and returns a new list
 * or array or a single value, and none of them changes the source. Null is handled only where a
 * method checks for it. IsNullOrEmpty, GetRandom, SafeGet, IsSame and ToFancyString accept null,
 * while the others throw on a null source when they iterate it or read its length.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Collection helpers. Map runs eagerly: with a function it returns the new list (an array for
/// an array), with an action it just runs it on every item.
/// </summary>
public static class CollectionExtensions
{
    public static void Map<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (T item in source)
        {
            action(item);
        }
    }

    public static List<TResult> Map<T, TResult>(this IEnumerable<T> source, Func<T, TResult> func)
    {
        List<TResult> result = new List<TResult>();
        foreach (T item in source)
        {
            result.Add(func(item));
        }
        return result;
    }

    /// <summary>
    /// For an array argument this overload wins over the IEnumerable one because T[] is the more
    /// specific type, so mapping an array gives an array and mapping a list gives a List.
    /// </summary>
    public static TResult[] Map<T, TResult>(this T[] source, Func<T, TResult> func)
    {
        TResult[] result = new TResult[source.Length];
        for (int i = 0; i < source.Length; i++)
        {
            result[i] = func(source[i]);
        }
        return result;
    }

    /// <summary>
    /// Goes through the List-returning overload and then copies the list into an array with
    /// ToArray.
    /// </summary>
    public static TResult[] MapArr<T, TResult>(this IEnumerable<T> source, Func<T, TResult> func)
    {
        return Map(source, func).ToArray();
    }

    public static List<T> Filter<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        List<T> result = new List<T>();
        foreach (T item in source)
        {
            if (predicate(item))
            {
                result.Add(item);
            }
        }
        return result;
    }

    /// <summary>
    /// Stops at the first match; an empty source gives false.
    /// </summary>
    public static bool IsAny<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        foreach (T item in source)
        {
            if (predicate(item))
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }

    /// <summary>
    /// True when every item of items is in source.
    /// </summary>
    public static bool ContainsAll<T>(ICollection<T> source, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            if (!source.Contains(item))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A random item (engine random); default for an empty list.
    /// </summary>
    public static T GetRandom<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        // Random.Range with int arguments excludes the maximum, so for three items the index is 0,
        // 1 or 2.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// The value under key when there is one of type T, otherwise default.
    /// </summary>
    public static T SafeGet<T>(this Dictionary<string, object> dict, string key)
    {
        object value;
        // A null dict or key, a missing key, a stored null and a value of another type all give
        // default, since value is T is false for null.
        if (dict != null && key != null && dict.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }
        return default(T);
    }

    public static bool IsSame<T>(this T[] a, T[] b)
    {
        // Two nulls, or the same array passed twice, count as the same; a single null does not.
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a == null || b == null || a.Length != b.Length)
        {
            return false;
        }
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < a.Length; i++)
        {
            if (!comparer.Equals(a[i], b[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// "{key: value, ...}" for logs.
    /// </summary>
    public static string ToFancyString<TKey, TValue>(this IDictionary<TKey, TValue> dict)
    {
        if (dict == null)
        {
            return "null";
        }
        // Keys and values are appended as objects, so a null key or value adds nothing. Two
        // entries come out as {a: 1, b: 2}.
        StringBuilder sb = new StringBuilder("{");
        bool first = true;
        foreach (KeyValuePair<TKey, TValue> kvp in dict)
        {
            if (!first)
            {
                sb.Append(", ");
            }
            first = false;
            sb.Append(kvp.Key).Append(": ").Append(kvp.Value);
        }
        return sb.Append("}").ToString();
    }

    /// <summary>
    /// "[a, b, ...]" for logs.
    /// </summary>
    public static string ToFancyString<T>(this IEnumerable<T> items)
    {
        if (items == null)
        {
            return "null";
        }
        StringBuilder sb = new StringBuilder("[");
        bool first = true;
        foreach (T item in items)
        {
            if (!first)
            {
                sb.Append(", ");
            }
            first = false;
            sb.Append(item);
        }
        return sb.Append("]").ToString();
    }
}
