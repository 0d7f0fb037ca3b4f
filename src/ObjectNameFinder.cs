/*
 * Finds a scene object by its serialized name through GameObject.Find and derives its world
 * position from that lookup. Validation adds a non-empty name check on top of the base finder's
 * result. ChangeName ignores null or empty input, so a name once set can't be cleared through it.
 */
using UnityEngine;

public class ObjectNameFinder : TargetFinder , IGameObjectFinder, IPositionFinder
{
    [SerializeField]
    protected string _name = string.Empty;

    public override bool ValidateFinder()
    {
        bool valid = base.ValidateFinder();
        if ( string.IsNullOrEmpty( _name ) )
        {
            Debug.LogError( "ObjectNameFinder : no name specified to find!" );
            valid = false;
        }

        return valid;
    }

    public bool TryGetTarget( out GameObject target )
    {
        // GameObject.Find returns only active objects and the first match by name, and every miss
        // logs an error.
        target = GameObject.Find( _name );
        if ( target == null )
        {
            Debug.LogError( "ObjectNameFinder: could not find object with name " + _name );
        }

        return target != null;
    }

    public Vector3 GetPosition()
    {
        Vector3 pos;
        // The success flag is dropped, so a missing object yields Vector3.zero here.
        TryGetPosition( out pos );
        return pos;
    }

    public bool TryGetPosition( out Vector3 pos )
    {
        bool found = false;
        pos = Vector3.zero;

        GameObject target = null;

        if ( TryGetTarget( out target ) )
        {
            pos = target.transform.position;
            found = true;
        }

        return found;
    }

    public void ChangeName( string newName )
    {
        if ( string.IsNullOrEmpty(newName) ) return;
        _name = newName;
    }
}
