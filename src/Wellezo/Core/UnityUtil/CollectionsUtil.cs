using System.Collections.Generic;

namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// Typed reads from parsed JSON objects (dictionary.GetString("productId"), ...). A missing key,
	/// a null value or one that does not convert gives the default. The reads are WellezoUtil's.
	/// </summary>
	public static class CollectionsUtil
	{
		public static string GetString(this IDictionary<string, object> dict, string key, string defaultValue = null)
		{
			return WellezoUtil.GetOrDefaultString(dict, key, defaultValue);
		}

		/// <summary>
		/// Accepts a bool, a number (non-zero is true) or the strings "true"/"false".
		/// </summary>
		public static bool GetBool(this IDictionary<string, object> dict, string key, bool defaultValue = false)
		{
			return WellezoUtil.GetOrDefaultBoolean(dict, key, defaultValue);
		}

		public static int GetInt(this IDictionary<string, object> dict, string key, int defaultValue = 0)
		{
			return WellezoUtil.GetOrDefaultInt32(dict, key, defaultValue);
		}

		public static long GetLong(this IDictionary<string, object> dict, string key, long defaultValue = 0)
		{
			return WellezoUtil.GetOrDefaultInt64(dict, key, defaultValue);
		}

		/// <summary>
		/// The JSON array under key as a list of objects; defaultValue when there is none.
		/// </summary>
		public static List<object> GetListOrDefault(this IDictionary<string, object> dict, string key, List<object> defaultValue = null)
		{
			return WellezoUtil.GetList<object>(dict, key) ?? defaultValue;
		}
	}
}
