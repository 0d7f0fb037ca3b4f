/*
 * Serializable wrapper that forwards target lookups to the wrapped IGameObjectFinder; it is valid
 * only when the wrapper and the wrapped finder both validate.
 */
using System;
using UnityEngine;

[Serializable]
public class GameObjectFinder : SVInterfaceComponent<IGameObjectFinder>, IGameObjectFinder
{
    public bool TryGetTarget( out GameObject target )
    {
        return Interface.TryGetTarget( out target );
    }

    public bool ValidateFinder()
    {
        return IsValid && Interface.ValidateFinder();
    }
}
