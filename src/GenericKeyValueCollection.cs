/*
 * A string-to-string dictionary with typed getters and setters for bool, int, double and enum
 * values. Values are stored as text from ToString and parsed back on every read. Each type has
 * three forms. Get throws on a missing key or bad text. TryGet returns false instead. GetOrDefault
 * falls back to the supplied default.
 */
using System;
using System.Collections.Generic;

public class GenericKeyValueCollection : Dictionary<string, string>
{
    public bool GetBool(string key)
    {
	    // Throws KeyNotFoundException for a missing key and FormatException for text other than
	    // "true" or "false", compared case-insensitively.
	    return Boolean.Parse(this[key]);
    }

    public bool GetBoolOrDefault(string key, bool defaultValue)
    {
		bool b = defaultValue;
        // TryGetBool overwrites b with false on failure, so the default has to be returned
        // explicitly here. The same pattern applies to the int, double and enum variants.
        if (TryGetBool(key, out b))
            return b;
	    return defaultValue;
    }

	public bool TryGetBool(string key, out bool value)
	{
		value = false;

		string b;
		return TryGetValue(key, out b) && Boolean.TryParse(b, out value);
	}
	
    public int GetInt(string key)
    {
	    return Int32.Parse(this[key]);
    }

    public int GetIntOrDefault(string key, int defaultValue = 0)
    {
		int i = defaultValue;
        // Example: stored text "abc" with default 5 makes TryGetInt set i to 0 and return false,
        // so this method returns 5.
        if (TryGetInt(key, out i))
            return i;
	    return defaultValue;
    }

	public bool TryGetInt(string key, out int value)
	{
		value = 0;

		string s;
		return TryGetValue(key, out s) && Int32.TryParse(s, out value);
	}

	public double GetDouble(string key)
    {
	    return Double.Parse(this[key]);
    }

    public double GetDoubleOrDefault(string key, double defaultValue = 0)
    {
		double d = defaultValue;
        if (TryGetDouble(key, out d))
            return d;
	    return defaultValue;
    }

	public bool TryGetDouble(string key, out double value)
	{
		value = 0;

		string s;
		return TryGetValue(key, out s) && Double.TryParse(s, out value);
	}

	public TEnum GetEnum<TEnum>(string key) where TEnum : struct, IConvertible
    {
	    Type t = typeof(TEnum);
    
	    // Rejects non-enum structs with an ArgumentException, whereas TryGetEnum just returns
	    // false for them.
	    if (!t.IsEnum)
	        throw new ArgumentException("TEnum must be an enumerated type");
    
		return (TEnum)Enum.Parse(typeof(TEnum), this[key]);
    }

    public TEnum GetEnumOrDefault<TEnum>(string key, TEnum defaultValue) where TEnum : struct, IConvertible
    {
		TEnum e = defaultValue;
        if (TryGetEnum<TEnum>(key, out e))
            return e;
	    return defaultValue;
    }

	public bool TryGetEnum<TEnum>(string key, out TEnum value) where TEnum : struct, IConvertible
	{
		value = default(TEnum);

		Type t = typeof(TEnum);
		if (!t.IsEnum)
			return false;

		string s;
		if (!TryGetValue(key, out s))
			return false;

		// Enum.TryParse is case-sensitive here and also accepts numeric text such as "3", even
		// when no named member has that value.
		return Enum.TryParse<TEnum>(s, out value);
	}

	public void Add<TValue>(string key, TValue value)
	{
		// Uses Dictionary.Add, so a duplicate key throws ArgumentException. Set overwrites
		// instead.
		base.Add(key, value.ToString());
    }

	public void Set<TValue>(string key, TValue value)
	{
		this[key] = value.ToString();
	}
	
	/// <summary>
	/// Writes a double, adding the key if it is absent and overwriting it if it exists.
	/// </summary>
	public void SafeSet(string key, double value)
    {
	    if (!ContainsKey(key))
	        Add(key, value.ToString("R"));    //'R' required to prevent data loss
	    else
	        Set(key, value.ToString("R"));    //'R' required to prevent data loss
    }

	public void SafeRemove(string key)
	{
		if (ContainsKey(key))
			Remove(key);
	}
}
