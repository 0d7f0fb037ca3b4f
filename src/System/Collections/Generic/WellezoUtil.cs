using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

// Callers reach WellezoUtil through `using System.Collections.Generic;` alone (Festival, ProductionBuilding,
// FranchiseDataModel and others import no Wellezo namespace), so it lives in that namespace.
namespace System.Collections.Generic
{
	/// <summary>
	/// Typed reads from the string-keyed dictionaries that JSON and blob data arrive as. A missing
	/// key, a null value or a value that does not convert gives the default (or null) instead of
	/// throwing; numbers stored as long, double or string convert to the type asked for.
	/// </summary>
	public static class WellezoUtil
	{
		private static int _guidCounter;

		public static string GetOrDefaultString(this IDictionary<string, object> dict, string key, string defaultValue = null)
		{
			object value;
			if (!TryGetValue(dict, key, out value))
			{
				return defaultValue;
			}
			string text = value as string;
			return text ?? Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static int GetOrDefaultInt32(this IDictionary<string, object> dict, string key, int defaultValue = 0)
		{
			return GetOrDefault(dict, key, defaultValue);
		}

		public static long GetOrDefaultInt64(this IDictionary<string, object> dict, string key, long defaultValue = 0)
		{
			return GetOrDefault(dict, key, defaultValue);
		}

		public static uint GetOrDefaultUInt32(this IDictionary<string, object> dict, string key, uint defaultValue)
		{
			return GetOrDefault(dict, key, defaultValue);
		}

		public static float GetOrDefaultSingle(this IDictionary<string, object> dict, string key, float defaultValue)
		{
			return GetOrDefault(dict, key, defaultValue);
		}

		public static bool GetOrDefaultBoolean(this IDictionary<string, object> dict, string key, bool defaultValue)
		{
			return GetOrDefault(dict, key, defaultValue);
		}

		/// <summary>
		/// The boolean stored under key; null when there is none or it does not convert.
		/// </summary>
		public static bool? GetNullableBoolean(this IDictionary<string, object> dict, string key)
		{
			object value;
			bool converted;
			if (!TryGetValue(dict, key, out value) || !TryConvert(value, out converted))
			{
				return null;
			}
			return converted;
		}

		/// <summary>
		/// The dictionary stored under key; null when there is none or the value is not a string-keyed
		/// dictionary.
		/// </summary>
		public static Dictionary<string, object> GetDictionary(this IDictionary<string, object> dict, string key)
		{
			object value;
			if (!TryGetValue(dict, key, out value))
			{
				return null;
			}
			Dictionary<string, object> result = value as Dictionary<string, object>;
			if (result != null)
			{
				return result;
			}
			IDictionary<string, object> other = value as IDictionary<string, object>;
			return other != null ? new Dictionary<string, object>(other) : null;
		}

		/// <summary>
		/// The list of dictionaries stored under key, as JSON object arrays are read.
		/// </summary>
		public static List<Dictionary<string, object>> GetList(this IDictionary<string, object> dict, string key)
		{
			return GetList<Dictionary<string, object>>(dict, key);
		}

		/// <summary>
		/// The list stored under key with each element as T. Null when the key is missing, the value is
		/// not a list, or any element is neither a T nor convertible to one.
		/// </summary>
		public static List<T> GetList<T>(this IDictionary<string, object> dict, string key)
		{
			object value;
			if (!TryGetValue(dict, key, out value))
			{
				return null;
			}
			List<T> typed = value as List<T>;
			if (typed != null)
			{
				return typed;
			}
			IEnumerable items = value as IEnumerable;
			if (items == null || value is string || value is IDictionary)
			{
				return null;
			}

			List<T> result = new List<T>();
			foreach (object item in items)
			{
				T converted;
				if (!TryConvert(item, out converted))
				{
					return null;
				}
				result.Add(converted);
			}
			return result;
		}

		/// <summary>
		/// A new GUID string hashed from this device's id, the current time and a per-run counter, so
		/// that two calls never give the same value.
		/// </summary>
		public static string GenerateDeviceAndTimeHashGuid()
		{
			int counter = System.Threading.Interlocked.Increment(ref _guidCounter);
			string seed = UnityEngine.SystemInfo.deviceUniqueIdentifier + "|" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)
			              + "|" + counter.ToString(CultureInfo.InvariantCulture) + "|" + Guid.NewGuid().ToString("N");
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(seed));
				return new Guid(hash).ToString();
			}
		}

		private static bool TryGetValue(IDictionary<string, object> dict, string key, out object value)
		{
			value = null;
			if (dict == null || key == null || !dict.TryGetValue(key, out value))
			{
				return false;
			}
			return value != null;
		}

		public static T GetOrDefault<T>(this IDictionary<string, object> dict, string key, T defaultValue)
		{
			object value;
			T converted;
			if (TryGetValue(dict, key, out value) && TryConvert(value, out converted))
			{
				return converted;
			}
			return defaultValue;
		}

		public static double GetOrDefaultDouble(this IDictionary<string, object> dict, string key, double defaultValue)
		{
			return GetOrDefault(dict, key, defaultValue);
		}

		/// <summary>
		/// The value stored under key in a typed dictionary, or defaultValue when there is none.
		/// </summary>
		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
		{
			TValue value;
			if (dict == null || key == null || !dict.TryGetValue(key, out value))
			{
				return defaultValue;
			}
			return value;
		}

		private static bool TryConvert<T>(object value, out T converted)
		{
			if (value is T)
			{
				converted = (T)value;
				return true;
			}
			converted = default(T);
			if (value == null)
			{
				return !typeof(T).IsValueType;
			}
			if (!(value is IConvertible))
			{
				return false;
			}
			try
			{
				Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				if (target == typeof(bool) && value is string)
				{
					converted = (T)(object)bool.Parse((string)value);
					return true;
				}
				converted = (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
