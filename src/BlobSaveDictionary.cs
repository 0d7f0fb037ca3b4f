/*
 * Stores string keys mapped to values limited to nested BlobSaveDictionary and BlobSaveList
 * instances, strings, bools and numeric primitives. The typed public Add overloads enforce that
 * limit at compile time. The copying constructor checks each value at run time and turns nested
 * Dictionary<string,object> and List<object> values into wrappers. Seen as a non-generic
 * IDictionary it is read-only: mutators throw and reads pass through to the inner Dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BlobSaveDictionary : ICollection, IDictionary
{
	private Dictionary<string,object> internalDictionary = new Dictionary<string, object>();
	
	public BlobSaveDictionary()
	{
	}
	/// <summary>
	/// Reads the enumerator from its current position to its end. A non-string key throws
	/// InvalidCastException, and a repeated key throws ArgumentException from Dictionary.Add,
	/// either of which aborts construction.
	/// </summary>
	public BlobSaveDictionary(IDictionaryEnumerator collection, bool deepCopy=true) 
	{
		while (collection.MoveNext())
		{
			AddObject((string)collection.Key, collection.Value, deepCopy);
		}
	}
	
	#region IDictionary implementation	
	void IDictionary.Add(object key, object value)
	{
		throw new System.InvalidOperationException();
	}
	void IDictionary.Clear()
	{
		throw new System.InvalidOperationException();
	}
	void IDictionary.Remove(object key)
	{
		throw new System.InvalidOperationException();
	}
	bool IDictionary.Contains(object key)
	{
		// A non-string key becomes null through the as cast, and Dictionary.ContainsKey throws
		// ArgumentNullException on null rather than returning false.
		return internalDictionary.ContainsKey(key as string);
	}
	System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator()
	{
		return internalDictionary.GetEnumerator();
	}
	/// <summary>
	/// Reports fixed size and read-only because every IDictionary mutator throws, though the typed
	/// Add overloads below still grow the collection.
	/// </summary>
	bool IDictionary.IsFixedSize
	{
		get {
			return true;
		}
	}
	bool IDictionary.IsReadOnly
	{
		get {
			return true;
		}
	}
	ICollection IDictionary.Keys
	{
		get {
			return internalDictionary.Keys;
		}
	}
	ICollection IDictionary.Values
	{
		get {
			return internalDictionary.Values;
		}
	}
	object IDictionary.this[object key]
	{
		get
		{
			return internalDictionary[key as string];
		}
		set
		{
			throw new System.InvalidOperationException();
		}
	}
	#endregion	
	
	#region ICollection implementation	
	void ICollection.CopyTo(Array array, int index)
	{
		((ICollection)internalDictionary).CopyTo(array, index);
	}
	int ICollection.Count
	{
		get {
			return internalDictionary.Count;
		}
	}
	bool ICollection.IsSynchronized
	{
		get {
			return ((ICollection)internalDictionary).IsSynchronized;
		}
	}
	object ICollection.SyncRoot
	{
		get {
			return ((ICollection)internalDictionary).SyncRoot;
		}
	}
	#endregion	
	
	#region IEnumerable implementation	
	IEnumerator IEnumerable.GetEnumerator()
	{
		return internalDictionary.GetEnumerator();
	}
	#endregion
	
    /// <summary>
    /// Each overload takes only a storable type, so no run-time check is needed; adding an existing
    /// key throws ArgumentException.
    /// </summary>
    public void Add(string key, BlobSaveDictionary value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, BlobSaveList value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, string value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, bool value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, sbyte value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, byte value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, Int16 value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, UInt16 value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, Int32 value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, UInt32 value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, Int64 value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, UInt64 value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, Single value)
    {
		internalDictionary.Add(key,value);
    }
    public void Add(string key, double value)
    {
		internalDictionary.Add(key,value);
    }
    /// <summary>
    /// Supported values are stored unchanged. Otherwise, with deepCopy, a
    /// Dictionary&lt;string,object&gt; or List&lt;object&gt; is rebuilt as a nested wrapper whose
    /// constructor recurses with the same flag. Anything else throws NotSupportedException,
    /// including a Dictionary&lt;string,int&gt;, which the as cast does not match.
    /// </summary>
    private void AddObject(string key, object value, bool deepCopy)
    {
		if (!BlobSaveCollectionsUtil.IsSupportedType(value))
		{
			if (deepCopy)
			{
				Dictionary<string,object> dic = value as Dictionary<string,object>;
				List<object> lst = value as List<object>;
				if (dic != null)
				{
					internalDictionary.Add(key, new BlobSaveDictionary(dic.GetEnumerator(),deepCopy));
					return;
				}
				else if (lst != null)
				{
					internalDictionary.Add(key, new BlobSaveList(lst.GetEnumerator(),deepCopy));
					return;
				}
			}
			throw new NotSupportedException("You may only use BlobSaveDictionary, BlobSaveList, string, bool, null, or a numeric primitive type.");
		}
		internalDictionary.Add(key,value);
    }
}
