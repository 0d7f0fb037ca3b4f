/*
 * Serializable wrapper that forwards both time queries to the wrapped ITimeFinder.
 */
using System;
using UnityEngine;

[Serializable]
public class TimeFinder : SVInterfaceComponent<ITimeFinder>, ITimeFinder
{
    public int GetTimeSeconds()
    {
        return Interface.GetTimeSeconds();
    }

    public float GetTimePrecise()
    {
        return Interface.GetTimePrecise();
    }
}
