using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Wellezo.Dravalin.ZLocalization
{
	/// <summary>
	/// The string table of one locale: packages ("Dialogs", "Item", "App", ...) of key to text. Texts
	/// may hold "{name}" placeholders, filled from the replacements of the call and then from the
	/// global replacements that hold for every lookup (such as the player's city name).
	/// </summary>
	public class FastLocalizer
	{
		private readonly string _locale;
		private readonly Dictionary<string, Dictionary<string, string>> _packages = new Dictionary<string, Dictionary<string, string>>();
		private readonly Dictionary<string, object> _globalReplacements = new Dictionary<string, object>();

		public FastLocalizer(string locale)
		{
			_locale = locale;
		}

		public string Locale
		{
			get { return _locale; }
		}

		/// <summary>
		/// Every later lookup of any package fills "{name}" with value, unless the call passes its own
		/// value for the same name.
		/// </summary>
		public void SetGlobalReplacement(string name, object value)
		{
			_globalReplacements[name] = value;
		}

		/// <summary>
		/// The global replacements, so a localizer built for another locale can take them over.
		/// </summary>
		public IDictionary<string, object> GlobalReplacements
		{
			get { return _globalReplacements; }
		}

		/// <summary>
		/// Adds or replaces one entry of the table.
		/// </summary>
		public void SetText(string package, string key, string text)
		{
			Dictionary<string, string> entries;
			if (!_packages.TryGetValue(package, out entries))
			{
				entries = new Dictionary<string, string>();
				_packages[package] = entries;
			}
			entries[key] = text;
		}

		public bool Exists(string package, string key)
		{
			string text;
			return TryGetText(package, key, out text);
		}

		public bool TryGetText(string package, string key, out string text)
		{
			text = null;
			if (package == null || key == null)
			{
				return false;
			}
			Dictionary<string, string> entries;
			return _packages.TryGetValue(package, out entries) && entries.TryGetValue(key, out text);
		}

		/// <summary>
		/// The text of package/key with its placeholders filled. A key the table lacks comes back as
		/// the key itself, so a missing string shows its name rather than nothing.
		/// </summary>
		public string Localize(string package, string key, IDictionary<string, object> replacements)
		{
			string text;
			if (!TryGetText(package, key, out text))
			{
				return key;
			}
			return Replace(text, replacements);
		}

		/// <summary>
		/// Fills each "{name}" whose name has a value; placeholders with no value stay as written.
		/// </summary>
		private string Replace(string text, IDictionary<string, object> replacements)
		{
			if (text == null || text.IndexOf('{') < 0)
			{
				return text;
			}

			StringBuilder result = new StringBuilder(text.Length);
			int index = 0;
			while (index < text.Length)
			{
				int open = text.IndexOf('{', index);
				int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
				if (open < 0 || close < 0)
				{
					result.Append(text, index, text.Length - index);
					break;
				}

				result.Append(text, index, open - index);
				string name = text.Substring(open + 1, close - open - 1);
				object value;
				if ((replacements != null && replacements.TryGetValue(name, out value))
				    || _globalReplacements.TryGetValue(name, out value))
				{
					result.Append(FormatValue(value));
				}
				else
				{
					result.Append(text, open, close - open + 1);
				}
				index = close + 1;
			}
			return result.ToString();
		}

		private static string FormatValue(object value)
		{
			ILocalizerToken token = value as ILocalizerToken;
			if (token != null)
			{
				return token.Localize();
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
