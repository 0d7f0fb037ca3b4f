using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assembles an achievement building's parts in Awake, once, when the object is created. Which set
/// it gets depends on the visit mode flag at that moment.
/// </summary>
public class AchievementBuildingArchetype : MonoBehaviour
{
	void Awake()
	{
		if (SVVisitModeManager.VisitMode)
		{
			// In visit mode every existing part is switched off and only mesh merging is added, so
			// nothing on this building answers touch.
			SVComponentUtil.DisableAllComponents(gameObject);

			// Mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();
		}
		else
		{
			var delegateComponent = gameObject.AddComponent<SVTouchDelegate>();

			// Animates the vertices of the mesh
			gameObject.AddComponent<VertexAnimator>();

			// Animates the mesh when tapped.
			var touchAnimation = gameObject.AddComponent<TouchAnimation>();

			// Allows the player to pull up edit mode with a hold.
			var holdToEdit = gameObject.AddComponent<HoldToEdit>();

			// Spawn resources when the score is much higher than the top price
			gameObject.AddComponent<ResourceSpawner>();

			// Allows structure to be built.
			var constructable = gameObject.AddComponent<ConstructableBuilding>();

			// Sets rotation clip.
			var buildingRotation = gameObject.AddComponent<BuildingRotation>();

			// Makes the building's mesh mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();

			// Fires event when road placed.
			var expansionCompleteDetector = gameObject.AddComponent<ExpansionCompleteDetector>();

			// Used to connect the road
			var streetDetector = gameObject.AddComponent<StreetDetector>();

			// Centers on building when selected.
			var selectCam = gameObject.AddComponent<CenterOnSelect>();
			selectCam.centerOnTap = false;

			// For spawning peeps that attract other peeps
			var spawnPeeps = gameObject.AddComponent<SpawnAndAttractPeeps>();

			var consumerBehavior = gameObject.AddComponent<BuilderConsumerBuilding>();
			gameObject.AddComponent<CoreDialogController>();

			// AchievementBuilding is last in the touch list below. It holds the place the action
			// bar has in other kinds.
			var achievementBuilding = gameObject.AddComponent<AchievementBuilding>();

			gameObject.AddComponent<SVEntityId>();

			// Load values.

			delegateComponent.TouchBehaviors = new List<SVTouchBehavior>
			{
				touchAnimation,
				expansionCompleteDetector,
				holdToEdit,
				streetDetector,
				selectCam,
				achievementBuilding
			};

			delegateComponent.Type = TouchDelegateType.entity;
			delegateComponent.visitEnabled = false;
			delegateComponent.SwallowTaps = true;

			touchAnimation.animClip = null;
			touchAnimation.animTarget = null;
			touchAnimation.shouldUseAnim = true;
			touchAnimation.particleOnTouch = null;

			constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/CivicSequence").GetComponent<ConstructionStageSequence>();

			buildingRotation.CanBeMirrored = true;

			selectCam.offset = Vector2.zero;
			selectCam.forceCamera = false;
			selectCam.zoomCamera = false;
			selectCam.zoomTo = 1f;

			spawnPeeps._numPeepsToAttract = 7;
			spawnPeeps._radius = 100;
			spawnPeeps._run = true;

			// The consumer wraps the ConstructableBuilding added above, so that part must exist by
			// this line.
			consumerBehavior.SetConsumer(new BuilderConsumer(constructable));
		}
	}
}
