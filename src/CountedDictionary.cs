/*
 * Keeps string-keyed integer values together with a running total, so the sum of all values can be
 * read without iterating. Add, Remove and Clear each update sum along with the dictionary, and Set
 * is a Remove followed by an Add.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CountedDictionary
{
	private Dictionary <string, int> dict;
	private int sum;

	public CountedDictionary()
	{
		dict = new Dictionary<string, int>();
		Clear();
	}
	
	public int GetValueSum()
	{
		return sum;
	}

	public void Clear() 
	{
		dict.Clear();
		sum = 0;
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key before sum is touched, so the total stays
	/// consistent; use Set to overwrite an existing key.
	/// </summary>
	public void Add(string name, int i)
	{
		dict.Add(name, i);
		sum += i;
	}

	public void Remove(string name)
	{
		if (dict.ContainsKey(name))
		{
			sum -= dict[name];
			dict.Remove(name);
		}
	}

	public int Get(string name)
	{
		return dict[name];
	}

	public void Set(string name, int i) 
	{
		Remove(name);
		Add(name, i);
	}

	public bool ContainsKey(string name)
	{
		return dict.ContainsKey(name);
	}

	public bool TryGetValue(string key, out int i)
	{
		return dict.TryGetValue(key, out i);
	}

	public List<string> Keys() {
		return new List<string>(dict.Keys);
	}

	public IEnumerable<KeyValuePair<string, int>> Dictionary() { 
		return dict;
	}
}
