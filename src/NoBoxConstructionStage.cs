/*
 * Wires the stage's own components to the finished building. It first copies every box collider on
 * the building onto the object holding the stage's collider, then disables that stage collider.
 * After that it points the pick, info, specialist, landmark, action bar and touch components at
 * the building. Running and skipping follow the same path, and Finish is called only once this
 * wiring is done.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoBoxConstructionStage : ConstructionStage
{
	public NoBoxConstructionStage() {}
	
	// Call inherit/build flow
	protected override void OnRun(Dictionary<string, object> runData)
	{
		SetupStageSequenceComponents();
		
		Finish();
	}
	
	#region Stage sequence components
	// Components that need to be set up after the constructable has been fully constructed
	private void SetupStageSequenceComponents()
	{
		// -- Black box --
		BoxCollider blackBoxCollider = GetStageComponent<BoxCollider>();
		GameObject target = blackBoxCollider.gameObject;	
		
		// Find all box colliders
		BoxCollider[] colliders = constructableBuilding.gameObject.GetComponents<BoxCollider>();
		foreach (BoxCollider collider in colliders)
		{	
			// Reconstruct box collider
			BoxCollider convertedCollider = target.AddComponent<BoxCollider>();
			convertedCollider.center = collider.center;
			convertedCollider.size = collider.size;
			convertedCollider.enabled = true;
		}
		// The disabled stage collider's center and size are still read below to place the pick
		// offset.
		blackBoxCollider.enabled = false;
		
		// -- Touch  --
		PickDisplay blackBoxPicker = GetStageComponent<PickDisplay>();
		// The offset is the centre of the collider's top face; for example, a center y of 1 and a
		// size y of 4 give y 3.
		blackBoxPicker.Offset = new Vector3(blackBoxCollider.center.x, blackBoxCollider.center.y + blackBoxCollider.size.y/2, blackBoxCollider.center.z);

		// -- InfoDisplay  --
		InfoDisplayBuilding infoDisplay = GetStageComponent<InfoDisplayBuilding>();
		if (null != infoDisplay)
		{
			infoDisplay.dataScript = constructableBuilding.gameObject.GetComponent<SVDataScript>();
		}

		// -- SpecialistInfo --
		SpecialistInfoBuilding specialistInfo = GetStageComponent<SpecialistInfoBuilding>();
		if (specialistInfo != null)
		{
			specialistInfo.SetTargetObject(constructableBuilding.gameObject);
		}

		// -- Landmark info --
		LandmarkInfoBuilding landmarkInfo = GetStageComponent<LandmarkInfoBuilding>();
		if (landmarkInfo != null)
		{
			landmarkInfo.SetTargetObject(constructableBuilding.gameObject);
		}

		// -- ActionBar --
		ActionBarController actionBar = GetStageComponent<ActionBarController>();
		actionBar.Target = constructableBuilding.gameObject;
		
		// -- Touch delegate --
		SVTouchDelegate touchDelegate = GetStageComponent<SVTouchDelegate>();
		touchDelegate.TouchBehaviors.Add(actionBar);
		
		// Spawn action bar icon
		if (_state != ConstructionStage.State.Skipping && !CitySimulationManager.Instance.IsSimulating && actionBar != null)
		{
			actionBar.SpawnActionBar(true);
		}
	}
	#endregion
	
	protected override void OnSkip()
	{
		// Skipping does the full wiring with no run data, since OnRun never reads its argument.
		OnRun(null);	
	}
}
