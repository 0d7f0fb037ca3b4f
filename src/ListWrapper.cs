/*
 * Serializable holder that wraps a list of Unity objects in one field.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ListWrapper
{
    public List<Object> list;

    public ListWrapper(List<Object> newList)
    {
        this.list = newList;
    }
}
