using System;
using System.Globalization;

/// <summary>
/// The result of a formula as a plain value (bool, number or string), formatted through the culture
/// it is asked for.
/// </summary>
public struct CommonExpressionType : IFormattable
{
	public readonly object value;

	public CommonExpressionType(object value)
	{
		this.value = value;
	}

	public string ToString(string format, IFormatProvider formatProvider)
	{
		return Convert.ToString(value, formatProvider) ?? string.Empty;
	}

	public override string ToString()
	{
		return ToString(null, CultureInfo.CurrentCulture);
	}
}
