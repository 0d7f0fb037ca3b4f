using System.Collections.Generic;

namespace Wellezo.Dravalin.ZLocalization
{
	/// <summary>
	/// The token ZLoc.TK hands out: a package and key, an optional variant and a count, resolved
	/// through ZLoc each time it is localized.
	/// </summary>
	public class LocalizerToken : ILocalizerToken
	{
		/// <summary>
		/// Passed as count when the text has no amount to show; no "count" replacement is made then.
		/// </summary>
		public const int NoCount = int.MinValue;

		private readonly string _package;
		private readonly string _key;
		private readonly string _variant;
		private readonly int _count;

		public LocalizerToken(string package, string key, string variant, int count)
		{
			_package = package;
			_key = key;
			_variant = variant;
			_count = count;
		}

		/// <summary>
		/// A non-empty variant selects the entry "key_variant" when the table has one, else the plain
		/// key is used. The count fills a "{count}" placeholder in the text.
		/// </summary>
		public string Localize()
		{
			string key = _key;
			if (!string.IsNullOrEmpty(_variant) && ZLoc.Exists(_package, _key + "_" + _variant))
			{
				key = _key + "_" + _variant;
			}

			Dictionary<string, object> replacements = null;
			if (_count != NoCount)
			{
				replacements = new Dictionary<string, object>();
				replacements["count"] = _count;
			}
			return ZLoc.T(_package, key, replacements);
		}

		public override string ToString()
		{
			return Localize();
		}
	}
}
