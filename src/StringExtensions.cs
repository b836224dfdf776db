using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// String, byte and string-building helpers.
/// </summary>
public static class StringExtensions
{
    public static bool IsEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static bool IsNotEmpty(this string s)
    {
        return !string.IsNullOrEmpty(s);
    }

    public static string Format(string format, object arg0)
    {
        return string.Format(CultureInfo.InvariantCulture, format, arg0);
    }

    /// <summary>
    /// The text without its non-ASCII characters.
    /// </summary>
    public static string CleanFromNonAscii(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        StringBuilder sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            if (c < 128)
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    public static byte[] GetBytes(this string s)
    {
        return Encoding.UTF8.GetBytes(s ?? string.Empty);
    }

    public static byte[] GetBytesUtf8(this string s)
    {
        return Encoding.UTF8.GetBytes(s ?? string.Empty);
    }

    public static string GetStringUtf8(this byte[] bytes)
    {
        return Encoding.UTF8.GetString(bytes);
    }

    public static string GetStringUtf8(byte[] bytes, int index, int count)
    {
        return Encoding.UTF8.GetString(bytes, index, count);
    }

    public static string ToBase64(this byte[] bytes)
    {
        return Convert.ToBase64String(bytes);
    }

    public static string Base64Encode(this string s)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? string.Empty));
    }

    public static byte[] Base64DecodeIntoBytes(this string s)
    {
        return Convert.FromBase64String(s);
    }

    public static string Base64DecodeUtf8(this string s)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(s));
    }

    /// <summary>
    /// The checksum of a text as validating messages sign it: the hash of its UTF-16 bytes.
    /// </summary>
    public static string GetValidatingMessageHash(this string s)
    {
        return SimpleHash.Hash(Encoding.Unicode.GetBytes(s ?? string.Empty));
    }

    /// <summary>
    /// Appends a date for a signed message: UTC, to the second, culture-independent, so it
    /// reads the same after a trip through JSON.
    /// </summary>
    public static StringBuilder AppendSpecial(this StringBuilder sb, DateTime date)
    {
        DateTime utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
        return sb.Append(utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Appends the items joined by "|" (a null item or array adds nothing for it).
    /// </summary>
    public static StringBuilder AppendSpecial(this StringBuilder sb, string[] items)
    {
        if (items == null)
        {
            return sb;
        }
        for (int i = 0; i < items.Length; i++)
        {
            if (i > 0)
            {
                sb.Append('|');
            }
            sb.Append(items[i]);
        }
        return sb;
    }

    /// <summary>
    /// Appends the pairs as "key=value" joined by "|", in ordinal key order, so the text does not
    /// depend on the dictionary's order.
    /// </summary>
    public static StringBuilder AppendSpecial(this StringBuilder sb, IDictionary<string, string> values)
    {
        if (values == null)
        {
            return sb;
        }
        List<string> keys = new List<string>(values.Keys);
        keys.Sort(string.CompareOrdinal);
        for (int i = 0; i < keys.Count; i++)
        {
            if (i > 0)
            {
                sb.Append('|');
            }
            sb.Append(keys[i]).Append('=').Append(values[keys[i]]);
        }
        return sb;
    }
}
