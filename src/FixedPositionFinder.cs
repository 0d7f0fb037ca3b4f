/*
 * Answers position queries with a serialized fixed point. It also resolves a target GameObject at
 * that point: it looks up the world cell and prefers a street tile, then an obstruction. When
 * neither is there, it adds a new child object placed at the point, so TryGetTarget always reports
 * success.
 */
using UnityEngine;

public class FixedPositionFinder : TargetFinder, IGameObjectFinder, IPositionFinder
{
    [SerializeField]
    protected Vector3 _position;

    public Vector3 GetPosition()
    {
        return _position;
    }

    public bool TryGetPosition( out Vector3 pos )
    {
        pos = _position;
        return true;
    }

    public bool TryGetTarget( out GameObject target )
    {
        target = null;
        WorldCell cell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates( _position );
        StreetTile tile = WorldCellManager.Instance.GetStreetTile( cell );
        if ( tile != null )
        {
            target = tile.gameObject;
        }
        else
        {
            SVObstruction obs = WorldCellManager.Instance.GetObstruction( cell );
            if ( obs != null )
            {

                target = obs.gameObject;
            }
        }

        if ( target == null )
        {
            // This branch runs on every call that finds neither a tile nor an obstruction, and
            // each such call adds another child under this object at the fixed point.
            target = NGUITools.AddChild( gameObject );
            target.transform.position = _position;
        }

        return true;
    }
}
