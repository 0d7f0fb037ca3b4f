using System.Collections.Generic;

/// <summary>
/// A string-to-object dictionary whose values are all T. Enumerating it, Values and the base
/// members see plain objects; the indexer and TryGetValue hand back T.
/// </summary>
public class SODictionary<T> : Dictionary<string, object>
{
	public new T this[string key]
	{
		get { return (T)base[key]; }
		set { base[key] = value; }
	}

	public bool TryGetValue(string key, out T value)
	{
		object stored;
		if (base.TryGetValue(key, out stored) && stored is T)
		{
			value = (T)stored;
			return true;
		}
		value = default(T);
		return false;
	}
}
