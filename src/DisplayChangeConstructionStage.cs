/*
 * Turns off the building's mesh-merge objects when it has a MeshMergeableBuilding, sets the
 * building active or inactive according to _displayBuilding, and finishes. Skipping applies only
 * the active state, and only when _setOnSkip is set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Construction stage for simply displaying the building on complete.</summary>
public class DisplayChangeConstructionStage : ConstructionStage
{
	[SerializeField] protected bool _displayBuilding = true;
	[SerializeField] protected bool _setOnSkip = true;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		MeshMergeableBuilding mb = constructableBuilding.gameObject.GetComponent<MeshMergeableBuilding>( );
		if ( mb != null )
		{
			mb.DisableMeshMergeObjects( );
		}

		// display the building
		constructableBuilding.gameObject.SetActive(_displayBuilding);

		Finish( );
	}

	protected override void OnSkip( )
	{
		if ( _setOnSkip ) {
			constructableBuilding.gameObject.SetActive(_displayBuilding);
		}
	}
}
