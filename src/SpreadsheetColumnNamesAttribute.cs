using System;

/// <summary>
/// Names the spreadsheet columns a data field is built from.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class SpreadsheetColumnNamesAttribute : Attribute
{
	public string[] names;

	public SpreadsheetColumnNamesAttribute(params string[] columnNames)
	{
		names = columnNames;
	}
}
