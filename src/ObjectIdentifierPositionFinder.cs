/*
 * Derives a position by asking the serialized identifier to create an instance and reading that
 * instance's local position. When no instance is created, it yields Vector3.zero and false.
 */
using UnityEngine;

public class ObjectIdentifierPositionFinder : MonoBehaviour, IPositionFinder
{
    [SerializeField]
    protected SVSequenceObjectIdentifier _identifier;

    public Vector3 GetPosition()
    {
        Vector3 pos;
        // The success flag is discarded, so a failed lookup returns Vector3.zero.
        TryGetPosition( out pos );
        return pos;
    }

    public bool TryGetPosition( out Vector3 pos )
    {
        pos = Vector3.zero;

        GameObject instance = _identifier.CreateInstance();
        if (instance != null) {
            // The local position is relative to the instance's parent, not the world.
            pos = instance.transform.localPosition;
        }

        return instance != null;
    }

    public bool ValidateFinder()
    {
        return true;
    }
}
