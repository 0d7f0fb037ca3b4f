using System;

/// <summary>
/// Marks a data field whose entries are built from a sub-table of the spreadsheet.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class SpreadsheetSubtableAttribute : Attribute
{
}
