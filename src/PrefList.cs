/*
 * Keeps a list of values mirrored in one PlayerPrefs string: the constructor loads it, and each
 * Add, Remove or Clear rewrites the whole key. Subclasses supply the per-item text conversion, and
 * items are joined with semicolons.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PrefList<T>
{
    private string _prefKey = string.Empty;
    private List<T> _list = new List<T>();

    public PrefList(string prefKey)
    {
        _prefKey = prefKey;
        // Load runs inside the base constructor, so the subclass StringToValue is called before
        // the subclass constructor body runs.
        Load();
    }

    public void Add(T str)
    {
        _list.Add(str);
        Save();
    }

    public void Remove(T type)
    {
        // List.Remove drops only the first equal item; a missing item changes nothing but still
        // saves.
        _list.Remove(type);
        Save();
    }

    public void Clear()
    {
        _list.Clear();
        Save();
    }

    public bool Contains(T type)
    {
        return _list.Contains(type);
    }

    public void Save()
    {
        string saveStr = string.Empty;
        foreach (var level in _list)
        {
            saveStr += ValueToString(level) + ";";
        }
        if (saveStr.Length > 0)
        {
            // Drops the trailing separator, e.g. items 3 and 7 build "3;7;", which becomes "3;7".
            saveStr = saveStr.Substring(0, saveStr.Length - 1);
        }

        PlayerPrefs.SetString(_prefKey, saveStr);
    }

    public void Load()
    {
        _list.Clear();
        string saveStr = PlayerPrefs.GetString(_prefKey, string.Empty);
        string[] split = saveStr.Split(new char[] { ';' });
        foreach (var s in split)
        {
            // An empty stored string splits into one empty piece, skipped here, so the list stays
            // empty.
            if (!string.IsNullOrEmpty(s))
            {
                _list.Add(StringToValue(s));
            }
        }
    }

    public List<T> ToList()
    {
        // Returns a copy, so changes by callers are not saved.
        return new List<T>(_list);
    }        

    protected abstract string ValueToString(T val);
    protected abstract T StringToValue(string s);
}

public class PrefIntList : PrefList<int>
{
    public PrefIntList(string prefStr)
        : base(prefStr)
    {
    }

    protected override string ValueToString(int val)
    {
        return val.ToString();
    }

    protected override int StringToValue(string s)
    {
        // int.Parse throws if a stored piece is not an integer.
        return int.Parse(s);
    }
}

public class PrefStringList : PrefList<string>
{
    public PrefStringList(string prefStr)
        : base(prefStr)
    {
    }

    protected override string ValueToString(string val)
    {
        return val;
    }

    protected override string StringToValue(string s)
    {
        return s;
    }
}
