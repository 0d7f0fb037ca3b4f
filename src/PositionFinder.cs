/*
 * Serializable wrapper that forwards position queries to the wrapped IPositionFinder; it is valid
 * only when the wrapper and wrapped finder both validate.
 */
using System;
using UnityEngine;

[Serializable]
public class PositionFinder : SVInterfaceComponent<IPositionFinder>, IPositionFinder
{
    public Vector3 GetPosition()
    {
        return Interface.GetPosition();
    }

    public bool TryGetPosition( out Vector3 pos )
    {
        return Interface.TryGetPosition( out pos );
    }

    public bool ValidateFinder()
    {
        return IsValid && Interface.ValidateFinder();
    }
}
