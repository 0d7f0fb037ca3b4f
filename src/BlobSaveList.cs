/*
 * Holds an ordered sequence of values limited to the same kinds as BlobSaveDictionary: nested
 * wrappers, strings, bools and numeric primitives. Typed Add overloads append at the end. The
 * copying constructor validates each element and converts nested Dictionary<string,object> and
 * List<object> values when deepCopy is true. The non-generic IList view is read-only, with its
 * mutators throwing InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BlobSaveList : ICollection, IEnumerable, IList
{
	private List<object> internalList = new List<object>();
	
	public BlobSaveList()
	{
	}
	/// <summary>
	/// Consumes the enumerator from its current position, so element order matches the source; an
	/// unsupported element throws and aborts construction.
	/// </summary>
	public BlobSaveList(IEnumerator collection, bool deepCopy=true)
	{
		while (collection.MoveNext())
		{
			AddObject(collection.Current, deepCopy);
		}
	}
	
	#region IList implementation
	int IList.Add(object value)
	{
		throw new System.InvalidOperationException();
	}
	void IList.Clear()
	{
		throw new System.InvalidOperationException();
	}
	void IList.Insert(int index, object value)
	{
		throw new System.InvalidOperationException();
	}
	void IList.Remove(object value)
	{
		throw new System.InvalidOperationException();
	}
	void IList.RemoveAt(int index)
	{
		throw new System.InvalidOperationException();
	}
	bool IList.Contains(object value)
	{
		// Matching uses the boxed value's Equals, so the type must match too: a 5 stored through
		// Add(Int64) is not found by Contains((object)5), which boxes an Int32.
		return internalList.Contains(value);
	}
	int IList.IndexOf(object value)
	{
		return internalList.IndexOf(value);
	}
	bool IList.IsFixedSize
	{
		get {
			return true;
		}
	}
	bool IList.IsReadOnly
	{
		get {
			return true;
		}
	}
	object IList.this[int index]
	{
		get
		{
			// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from List.
			return internalList[index];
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
		((ICollection)internalList).CopyTo(array, index);
	}
	int ICollection.Count
	{
		get {
			return internalList.Count;
		}
	}
	bool ICollection.IsSynchronized
	{
		get {
			return ((ICollection)internalList).IsSynchronized;
		}
	}
	object ICollection.SyncRoot
	{
		get {
			return ((ICollection)internalList).SyncRoot;
		}
	}
	#endregion	
	
	#region IEnumerable implementation	
	IEnumerator IEnumerable.GetEnumerator()
	{
		return internalList.GetEnumerator();
	}
	#endregion
	
    /// <summary>
    /// Each overload appends to the end, and duplicates are allowed, unlike keys in
    /// BlobSaveDictionary.
    /// </summary>
    public void Add(BlobSaveDictionary value)
    {
		internalList.Add(value);
    }
    public void Add(BlobSaveList value)
    {
		internalList.Add(value);
    }
    public void Add(string value)
    {
		internalList.Add(value);
    }
    public void Add(bool value)
    {
		internalList.Add(value);
    }
    public void Add(sbyte value)
    {
		internalList.Add(value);
    }
    public void Add(byte value)
    {
		internalList.Add(value);
    }
    public void Add(Int16 value)
    {
		internalList.Add(value);
    }
    public void Add(UInt16 value)
    {
		internalList.Add(value);
    }
    public void Add(Int32 value)
    {
		internalList.Add(value);
    }
    public void Add(UInt32 value)
    {
		internalList.Add(value);
    }
    public void Add(Int64 value)
    {
		internalList.Add(value);
    }
    public void Add(UInt64 value)
    {
		internalList.Add(value);
    }
    public void Add(Single value)
    {
		internalList.Add(value);
    }
    public void Add(double value)
    {
		internalList.Add(value);
    }
    /// <summary>
    /// Same decision as BlobSaveDictionary.AddObject, but it appends instead of keying: supported
    /// values go in as they are, nested generic collections become wrappers only when deepCopy is
    /// true, and everything else throws NotSupportedException.
    /// </summary>
    private void AddObject(object value, bool deepCopy)
    {
		if (!BlobSaveCollectionsUtil.IsSupportedType(value))
		{
			if (deepCopy)
			{
				Dictionary<string,object> dic = value as Dictionary<string,object>;
				List<object> lst = value as List<object>;
				if (dic != null)
				{
					internalList.Add(new BlobSaveDictionary(dic.GetEnumerator(),deepCopy));
					return;
				}
				else if (lst != null)
				{
					internalList.Add(new BlobSaveList(lst.GetEnumerator(),deepCopy));
					return;
				}
			}
			throw new NotSupportedException("You may only use BlobSaveDictionary, BlobSaveList, string, bool, null, or a numeric primitive type.");
		}
		internalList.Add(value);
    }
}
