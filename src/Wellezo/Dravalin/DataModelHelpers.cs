using System.Collections.Generic;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Builds ILoadJson models from parsed JSON, giving the default (null) instead of a half-loaded
	/// model when the JSON does not load.
	/// </summary>
	public static class DataModelHelpers
	{
		/// <summary>
		/// A new T loaded from json. On failure item is default(T) and the result false.
		/// </summary>
		public static bool LoadJsonOrDefault<T>(object json, out T item) where T : ILoadJson, new()
		{
			T model = new T();
			if (json != null && model.LoadJson(json))
			{
				item = model;
				return true;
			}
			item = default(T);
			return false;
		}

		/// <summary>
		/// One T per element of json, in order; null when json is null or any element fails to load.
		/// </summary>
		public static List<T> ListFromJsonOrDefault<T>(List<object> json) where T : ILoadJson, new()
		{
			if (json == null)
			{
				return null;
			}
			List<T> items = new List<T>(json.Count);
			foreach (object element in json)
			{
				T item;
				if (!LoadJsonOrDefault<T>(element, out item))
				{
					return null;
				}
				items.Add(item);
			}
			return items;
		}
	}
}
