using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One "oops" notice the live service sends players after a problem on its side: its id, its
/// title, body and button texts by locale ("en_US" -> text), and an optional reward (Currency,
/// the item id, and Amount) whose icon is shown at Scale percent of its size.
/// </summary>
public class SVOopsConfiguration
{
	public string Id;
	public Dictionary<string, string> Title;
	public Dictionary<string, string> Body;
	public Dictionary<string, string> Button;
	public string Currency;
	public int Amount;
	public int Scale = 100;

	/// <summary>
	/// Reads a notice from the service's form {id, title, body, button, currency, amount, scale};
	/// null when it has no id.
	/// </summary>
	public static SVOopsConfiguration FromDictionary(Dictionary<string, object> data)
	{
		string id = WellezoUtil.GetOrDefaultString(data, "id", null);
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		SVOopsConfiguration config = new SVOopsConfiguration();
		config.Id = id;
		config.Title = ReadTexts(data, "title");
		config.Body = ReadTexts(data, "body");
		config.Button = ReadTexts(data, "button");
		config.Currency = WellezoUtil.GetOrDefaultString(data, "currency", null);
		config.Amount = WellezoUtil.GetOrDefaultInt32(data, "amount", 0);
		config.Scale = WellezoUtil.GetOrDefaultInt32(data, "scale", 100);
		return config;
	}

	/// <summary>
	/// True when the notice has a title in the locale or in en_US.
	/// </summary>
	public bool HasTextFor(string locale)
	{
		return (locale != null && Title.ContainsKey(locale)) || Title.ContainsKey("en_US");
	}

	private static Dictionary<string, string> ReadTexts(Dictionary<string, object> data, string key)
	{
		Dictionary<string, string> texts = new Dictionary<string, string>();
		Dictionary<string, object> byLocale = WellezoUtil.GetDictionary(data, key);
		if (byLocale != null)
		{
			foreach (KeyValuePair<string, object> entry in byLocale)
			{
				texts[entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
			}
		}
		return texts;
	}
}
