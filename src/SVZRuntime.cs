using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The runtime variables (ZRT): values the live service can change without a new build, read by
/// name with the caller's default for a name that has no value. The runtime-variables service
/// hands its values over through SetValues, which replaces them all and raises ZRuntimeChanged.
/// </summary>
public class SVZRuntime : MonoBehaviour
{
	public static event Action ZRuntimeChanged;

	private static Dictionary<string, object> _values = new Dictionary<string, object>();

	/// <summary>Replaces every runtime variable with the service's values.</summary>
	public static void SetValues(Dictionary<string, object> values)
	{
		_values = values != null ? new Dictionary<string, object>(values) : new Dictionary<string, object>();
		Action handler = ZRuntimeChanged;
		if (handler != null)
		{
			handler();
		}
	}

	public static string GetOrDefault(string key, string defaultValue)
	{
		object value;
		if (!TryGet(key, out value))
		{
			return defaultValue;
		}
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public static bool GetOrDefault(string key, bool defaultValue)
	{
		object value;
		if (!TryGet(key, out value))
		{
			return defaultValue;
		}
		string text = value as string;
		if (text != null)
		{
			bool parsed;
			if (bool.TryParse(text, out parsed))
			{
				return parsed;
			}
			int number;
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number != 0 : defaultValue;
		}
		return ConvertOrDefault(value, defaultValue, Convert.ToBoolean);
	}

	public static int GetOrDefault(string key, int defaultValue)
	{
		object value;
		return TryGet(key, out value) ? ConvertOrDefault(value, defaultValue, Convert.ToInt32) : defaultValue;
	}

	public static float GetOrDefault(string key, float defaultValue)
	{
		object value;
		return TryGet(key, out value) ? ConvertOrDefault(value, defaultValue, Convert.ToSingle) : defaultValue;
	}

	/// <summary>
	/// The value converted (invariant culture), or defaultValue when it does not convert.
	/// </summary>
	private static T ConvertOrDefault<T>(object value, T defaultValue, Func<object, IFormatProvider, T> convert)
	{
		try
		{
			return convert(value, CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	/// <summary>
	/// A list variable: a list value as strings, or a comma-separated text split into its parts;
	/// an empty list when the variable has no value.
	/// </summary>
	public static List<string> GetList(string key)
	{
		List<string> result = new List<string>();
		object value;
		if (!TryGet(key, out value))
		{
			return result;
		}
		string text = value as string;
		if (text != null)
		{
			foreach (string part in text.Split(','))
			{
				string trimmed = part.Trim();
				if (trimmed.Length > 0)
				{
					result.Add(trimmed);
				}
			}
			return result;
		}
		System.Collections.IEnumerable list = value as System.Collections.IEnumerable;
		if (list != null)
		{
			foreach (object item in list)
			{
				if (item != null)
				{
					result.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
				}
			}
		}
		return result;
	}

	private static bool TryGet(string key, out object value)
	{
		value = null;
		return !string.IsNullOrEmpty(key) && _values.TryGetValue(key, out value) && value != null;
	}
}
