using System.Collections.Generic;
using UnityEngine;

/// <summary>Whenever a builder is needed, this construction stage sends builder started and stopped using messages.</summary>
public class UpdateBuilderConstructionStage : ConstructionStage
{
	[SerializeField] protected bool _builderInUse;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		// A rushed construction does not claim a builder.
		if ( _builderInUse && !ConstructionRushed )
		{
			constructableBuilding.RaiseStartedUsingBuilder();
		}
		else if ( !_builderInUse )
		{
			// A building without a BuilderConsumerBuilding is still released.
			BuilderConsumerBuilding bcb = null;
			
			if (constructableBuilding != null)
			{
				bcb = constructableBuilding.GetComponent<BuilderConsumerBuilding>();
			}

			// The below was added so the builder is freed up even if something went wrong earlier.
			if (constructableBuilding != null && (bcb == null || bcb.isBuilderInUse))
			{
				constructableBuilding.RaiseFinishedUsingBuilder();
			}
		}

		Finish();
	}

	/// <summary>
	/// A skip runs the same builder bookkeeping as a normal run.
	/// </summary>
	protected override void OnSkip()
	{
		OnRun(null);
	}
}
