using System;
using System.Globalization;

/// <summary>
/// Culture-independent conversions, so numbers written for ids, keys and labels look the same on
/// every device whatever its language settings.
/// </summary>
public static class WellezoConvert
{
	/// <summary>
	/// The value written with the invariant culture: 1234.5f gives "1234.5", an enum its name,
	/// null an empty string.
	/// </summary>
	public static string ToStringInvariant(this object value)
	{
		return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
	}

	/// <summary>
	/// The value in format with the invariant culture: 7 with "0000" gives "0007".
	/// </summary>
	public static string ToStringInvariant(this IFormattable value, string format)
	{
		return value.ToString(format, CultureInfo.InvariantCulture);
	}
}
