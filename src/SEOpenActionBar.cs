using UnityEngine;

/// <summary>
/// Opens the Action Bar with the building that has been
/// provided by the target finder. Sequence effect will fail if no target
/// finder is provided or if the Action Bar Controller is not found on the
/// target.
/// </summary>
public class SEOpenActionBar : SVSequenceEffect
{
	[SerializeField]
	protected GameObjectFinder _targetFinder = null;

	protected override void OnValidateTask()
	{
		base.OnValidateTask();
		
		// IsValid is checked first, so an unassigned finder gets its own message before
		// ValidateFinder runs.
		if (!_targetFinder.IsValid)
		{
			Fail("No target finder specified to get an object to open the Action Bar on!");
		}
		
		else if (!_targetFinder.ValidateFinder())
		{
			Fail("Validation failed on the target finder!");
		}
	}
	
    protected override void OnStart()
	{
		base.OnStart();

        GameObject target = null;

        if (_targetFinder.TryGetTarget(out target))
        {
            // Only the target object itself is searched, not its children.
            ActionBarController actionBarController = target.GetComponent<ActionBarController>();
			
            if( actionBarController != null )
			{
				// An action bar that is already open is left as it is.
				if( !actionBarController.IsOpen )
					actionBarController.SpawnActionBar();

				Finish();
			}
            else
			{
                Fail("No ActionBarController component on target " + target.name);
			}
        }
        else
        {
            Fail("Couldn't get a target to open the Action Bar on!");
		}
	}
}
