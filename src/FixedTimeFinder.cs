/*
 * Supplies a serialized fixed time as a float, or rounded to the nearest whole second.
 */
using UnityEngine;

public class FixedTimeFinder : TargetFinder, ITimeFinder
{
    [SerializeField]
    protected float _timeInSeconds;

    public int GetTimeSeconds()
    {
        return Mathf.RoundToInt( GetTimePrecise() );
    }

    public float GetTimePrecise()
    {
        return _timeInSeconds;
    }
}
