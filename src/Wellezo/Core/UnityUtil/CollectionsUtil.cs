using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// Typed reads from parsed JSON objects (dictionary.GetString("productId"), ...). A missing key,
	/// a null value or one that does not convert gives the default.
	/// </summary>
	public static class CollectionsUtil
	{
		public static string GetString(this IDictionary<string, object> dict, string key, string defaultValue = null)
		{
			object value;
			if (!TryGet(dict, key, out value))
			{
				return defaultValue;
			}
			return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Accepts a bool, a number (non-zero is true) or the strings "true"/"false".
		/// </summary>
		public static bool GetBool(this IDictionary<string, object> dict, string key, bool defaultValue = false)
		{
			object value;
			if (!TryGet(dict, key, out value))
			{
				return defaultValue;
			}
			try
			{
				string text = value as string;
				return text != null ? bool.Parse(text) : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static int GetInt(this IDictionary<string, object> dict, string key, int defaultValue = 0)
		{
			object value;
			if (!TryGet(dict, key, out value))
			{
				return defaultValue;
			}
			try
			{
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static long GetLong(this IDictionary<string, object> dict, string key, long defaultValue = 0)
		{
			object value;
			if (!TryGet(dict, key, out value))
			{
				return defaultValue;
			}
			try
			{
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// The JSON array under key as a list of objects; defaultValue when there is none.
		/// </summary>
		public static List<object> GetListOrDefault(this IDictionary<string, object> dict, string key, List<object> defaultValue = null)
		{
			object value;
			if (!TryGet(dict, key, out value))
			{
				return defaultValue;
			}
			List<object> list = value as List<object>;
			if (list != null)
			{
				return list;
			}
			IEnumerable items = value as IEnumerable;
			if (items == null || value is string || value is IDictionary)
			{
				return defaultValue;
			}
			list = new List<object>();
			foreach (object item in items)
			{
				list.Add(item);
			}
			return list;
		}

		private static bool TryGet(IDictionary<string, object> dict, string key, out object value)
		{
			value = null;
			return dict != null && key != null && dict.TryGetValue(key, out value) && value != null;
		}
	}
}
