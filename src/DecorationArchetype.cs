using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assembles a decoration's parts in Awake. It gets no street detector, upgrade part or builder
/// consumer.
/// </summary>
public class DecorationArchetype : MonoBehaviour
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
			// Mesh merging is added before the other parts here. In visit mode it's the only part
			// added.
			var delegateComponent = gameObject.AddComponent<SVTouchDelegate>();

			// Makes the building's mesh mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();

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

			// Allows building to perform specific animations
			var animationStateController = gameObject.AddComponent<AnimationStateController>();

			// Sets rotation clip.
			var buildingRotation = gameObject.AddComponent<BuildingRotation>();

			// Shows action bar when tapped.
			var showButtonsWhenTapped = gameObject.AddComponent<ActionBarController>();

			// Fires event when road placed.
			var expansionCompleteDetector = gameObject.AddComponent<ExpansionCompleteDetector>();
			gameObject.AddComponent<InfoDisplayBuilding>();
			gameObject.AddComponent<NextButtonBuilding>();

			// Centers on building when selected.
			var selectCam = gameObject.AddComponent<CenterOnSelect>();
			selectCam.centerOnTap = false;

			gameObject.AddComponent<SVEntityId>();
			gameObject.AddComponent<AmbientAnimations>();

			// No street detector is added, so it's absent from this touch list too.
			delegateComponent.TouchBehaviors = new List<SVTouchBehavior>
			{
				touchAnimation,
				expansionCompleteDetector,
				holdToEdit,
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
			selectCam.zoomTo = 0f;

			// Uses the decoration sequence. The clip list is then set to a new empty list, so the
			// controller starts with no state clips.
			constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/DecorationSequence").GetComponent<ConstructionStageSequence>();

			// Load values.
			animationStateController.animationStateClips = new List<AnimationStateClip>();

			buildingRotation.CanBeMirrored = true;
		}
	}
}
