using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assembles a community building's parts in Awake. It has no peep spawner, and its resource
/// granter is always added rather than depending on its data as for civic buildings.
/// </summary>
public class CommunityArchetype : MonoBehaviour
{

	void Awake()
	{
		if (SVVisitModeManager.VisitMode)
		{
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

			// Makes the building's mesh mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();

			// Fires event when road placed.
			var expansionCompleteDetector = gameObject.AddComponent<ExpansionCompleteDetector>();

			// Shows action bar when tapped.
			var showButtonsWhenTapped = gameObject.AddComponent<ActionBarController>();

			// Shows that this building grants resources.
			gameObject.AddComponent<ResourceGranterBuilding>();

			// Allows structure to be built.
			var constructable = gameObject.AddComponent<ConstructableBuilding>();

			// Allows structure to be upgraded.
			gameObject.AddComponent<UpgradeableBuilding>();

			// Sets rotation clip.
			var buildingRotation = gameObject.AddComponent<BuildingRotation>();

			// Used to connect the road
			var streetDetector = gameObject.AddComponent<StreetDetector>();

			// Centers on building when selected.
			var selectCam = gameObject.AddComponent<CenterOnSelect>();

			gameObject.AddComponent<InfoDisplayBuilding>();

			var consumerBehavior = gameObject.AddComponent<BuilderConsumerBuilding>();
			gameObject.AddComponent<CoreDialogController>();

			gameObject.AddComponent<HouseUpgradeRewardViewActivator>();
			gameObject.AddComponent<NextButtonBuilding>();

			gameObject.AddComponent<SVEntityId>();

			// Load values.

			delegateComponent.TouchBehaviors = new List<SVTouchBehavior>
			{
				touchAnimation,
				expansionCompleteDetector,
				holdToEdit,
				streetDetector,
				selectCam,
				showButtonsWhenTapped
			};

			delegateComponent.Type = TouchDelegateType.entity;
			delegateComponent.visitEnabled = false;
			delegateComponent.SwallowTaps = true;

			touchAnimation.animClip = null;
			touchAnimation.animTarget = null;
			touchAnimation.shouldUseAnim = true;
			touchAnimation.particleOnTouch = null;

			selectCam.offset = Vector2.zero;
			selectCam.forceCamera = false;
			selectCam.zoomCamera = false;
			// Zoom target is 0 here, against 1 for civic and business buildings, while zoomCamera
			// stays off. centerOnTap keeps its default.
			selectCam.zoomTo = 0f;

			constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/CivicSequence").GetComponent<ConstructionStageSequence>();

			buildingRotation.CanBeMirrored = true;

			// The consumer wraps the ConstructableBuilding added above, so it must exist by this
			// line.
			consumerBehavior.SetConsumer(new BuilderConsumer(constructable));
		}
	}
}
