using System;
using System.Globalization;

namespace Wellezo.Dravalin.ZLocalization
{
	/// <summary>
	/// Formats numbers and dates the way the current locale (the one ZLoc answers in) writes them.
	/// </summary>
	public static class LocaleFormatter
	{
		/// <summary>
		/// format "number" writes a whole number, with the locale's digit grouping unless useGrouping
		/// is false (1500 gives "1,500" or "1500" in en_US).
		/// </summary>
		public static string formatNumber(long number, string format, bool useGrouping = true)
		{
			CultureInfo culture = CurrentCulture();
			if (format == "number" && useGrouping)
			{
				return number.ToString("N0", culture);
			}
			return number.ToString("D", culture);
		}

		/// <summary>
		/// format "date" writes the locale's short date; any other format the short date and time.
		/// </summary>
		public static string formatDate(DateTime date, string format)
		{
			CultureInfo culture = CurrentCulture();
			return date.ToString(format == "date" ? "d" : "g", culture);
		}

		/// <summary>
		/// The culture of a locale such as "en_US"; the invariant culture when the platform does not
		/// know it.
		/// </summary>
		public static CultureInfo CultureForLocale(string locale)
		{
			if (string.IsNullOrEmpty(locale))
			{
				return CultureInfo.InvariantCulture;
			}
			try
			{
				return CultureInfo.GetCultureInfo(locale.Replace('_', '-'));
			}
			catch (CultureNotFoundException)
			{
				return CultureInfo.InvariantCulture;
			}
		}

		private static CultureInfo CurrentCulture()
		{
			return CultureForLocale(ZLoc.instance != null ? ZLoc.instance.Locale : null);
		}
	}
}
