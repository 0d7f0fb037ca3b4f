using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Helpers for the save collections: which values they may hold, and turning a save dictionary
/// back into the plain name-to-value form that RestoreFromBlobData reads.
/// </summary>
public static class BlobSaveCollectionsUtil
{
	/// <summary>
	/// True for null, the save collections themselves, string, bool and the numeric primitive
	/// types.
	/// </summary>
	public static bool IsSupportedType(object value)
	{
		return value == null
			|| value is BlobSaveDictionary
			|| value is BlobSaveList
			|| value is string
			|| value is bool
			|| value is sbyte || value is byte
			|| value is Int16 || value is UInt16
			|| value is Int32 || value is UInt32
			|| value is Int64 || value is UInt64
			|| value is Single || value is double;
	}

	/// <summary>
	/// A new Dictionary with the same entries. Nested save dictionaries and lists become
	/// Dictionary&lt;string, object&gt; and List&lt;object&gt; in turn; other values are kept as they are.
	/// </summary>
	public static Dictionary<string, object> ConvertBlobSaveDictionaryToDictionary(BlobSaveDictionary blobDictionary)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		IDictionaryEnumerator entries = ((IDictionary)blobDictionary).GetEnumerator();
		while (entries.MoveNext())
		{
			result[(string)entries.Key] = ConvertValue(entries.Value);
		}
		return result;
	}

	private static List<object> ConvertBlobSaveList(BlobSaveList blobList)
	{
		List<object> result = new List<object>();
		foreach (object value in blobList)
		{
			result.Add(ConvertValue(value));
		}
		return result;
	}

	private static object ConvertValue(object value)
	{
		BlobSaveDictionary nestedDictionary = value as BlobSaveDictionary;
		if (nestedDictionary != null)
		{
			return ConvertBlobSaveDictionaryToDictionary(nestedDictionary);
		}
		BlobSaveList nestedList = value as BlobSaveList;
		if (nestedList != null)
		{
			return ConvertBlobSaveList(nestedList);
		}
		return value;
	}
}
