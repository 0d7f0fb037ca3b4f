/*
 * Finishes after _nonPersistentWaitTime seconds through Invoke. When ShouldSaveState is true the
 * wait cannot persist, so it logs an error and finishes immediately.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Construction stage for pausing building progress for a set amount.</summary>
public class WaitConstructionStage : ConstructionStage
{
	[SerializeField] protected float _nonPersistentWaitTime = 1.0f;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		if ( !ShouldSaveState )
		{
			Invoke( "Finish", _nonPersistentWaitTime );
		}
		else
		{
			Debug.LogError( "Cannot persist ' WaitConstructionStage'. Use ' BuildConstructionStage ' for persistent wait across sessions!" );
			Finish();
		}
	}
}
