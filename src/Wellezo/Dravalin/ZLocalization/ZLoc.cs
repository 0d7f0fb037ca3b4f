using System.Collections.Generic;

namespace Wellezo.Dravalin.ZLocalization
{
	/// <summary>
	/// Localized string lookups by package and key, answered by the localizer of the current locale
	/// that ZLocManager installs. Before one is installed, and for keys its table lacks, a lookup
	/// gives the key itself.
	/// </summary>
	public static class ZLoc
	{
		/// <summary>
		/// The localizer of the current locale; ZLocManager replaces it when the locale changes.
		/// </summary>
		public static FastLocalizer instance;

		/// <summary>
		/// The text of package/key with "{name}" placeholders filled from replacements (may be null).
		/// </summary>
		public static string T(string package, string key, Dictionary<string, object> replacements = null)
		{
			if (instance == null)
			{
				return key;
			}
			return instance.Localize(package, key, replacements);
		}

		/// <summary>
		/// Like T, with the replacements given as alternating name, value pairs:
		/// T2("App", "storage_full", "storageName", token). A trailing name without a value is ignored.
		/// </summary>
		public static string T2(string package, string key, params object[] replacementPairs)
		{
			Dictionary<string, object> replacements = null;
			if (replacementPairs != null && replacementPairs.Length > 1)
			{
				replacements = new Dictionary<string, object>();
				for (int i = 0; i + 1 < replacementPairs.Length; i += 2)
				{
					string name = replacementPairs[i] as string;
					if (name != null)
					{
						replacements[name] = replacementPairs[i + 1];
					}
				}
			}
			return T(package, key, replacements);
		}

		/// <summary>
		/// A token for package/key that is localized when used, e.g. as a replacement value. variant
		/// picks "key_variant" when the table has it; count fills "{count}" unless it is int.MinValue.
		/// </summary>
		public static ILocalizerToken TK(string package, string key, string variant, int count)
		{
			return new LocalizerToken(package, key, variant, count);
		}

		/// <summary>
		/// Whether the current locale's table has package/key.
		/// </summary>
		public static bool Exists(string package, string key)
		{
			return instance != null && instance.Exists(package, key);
		}
	}
}
