/*
 * Abstract base for finders whose target is an instance created for a string id; subclasses decide
 * how to create and destroy instances. Validation only requires a non-empty id and does not call
 * the base finder check.
 */
using UnityEngine;

public abstract class SVSequenceObjectIdentifier : TargetFinder, IGameObjectFinder
{
    public string id;

    public override bool ValidateFinder()
    {
        bool valid = true;
        if ( string.IsNullOrEmpty( id ) )
        {
            valid = false;
            Debug.LogError( "No id specified to get an instance for!" );
        }

        return valid;
    }

    public bool TryGetTarget( out GameObject target )
    {
        // Every call creates an instance through the subclass.
        target = CreateInstance();
        return target != null;
    }

    public abstract GameObject CreateInstance();
    public abstract void DestroyInstance( GameObject instance );
}
