using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assembles a business's parts in Awake. Its peep spawner doubles as fund and rush behavior, and
/// its ambient animations depend on the harvestable state.
/// </summary>
public class BusinessArchetype : MonoBehaviour
{
	void Awake()
	{
		if (SVVisitModeManager.VisitMode)
		{
			var types = new[]
			{
				typeof(BoxCollider),
				typeof(PickDisplay),
				typeof(SVDataScript)
			};
			// Collider, pick display and data script are passed as a type list, unlike the bare
			// call other kinds make in visit mode.
			SVComponentUtil.DisableAllComponents(gameObject, types);

			// Mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();
			// These parts are added after the disable call, so that call doesn't switch them off.
			// The building can still animate and carry a visit reward.
			gameObject.AddComponent<SVEntityId>();
			gameObject.AddComponent<SVTouchDelegate>();
			gameObject.AddComponent<VertexAnimator>();
			gameObject.AddComponent<TouchAnimation>();
			var visitRewardAction = gameObject.AddComponent<VisitActionReward>();
			// Setup runs right after AddComponent, which has already run the reward's Awake.
			visitRewardAction.Setup();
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

			// Gives the building the ability to be harvested.
			var harvestable = gameObject.AddComponent<HarvestableBuilding>();

			// Shows action bar when tapped.
			var showButtonsWhenTapped = gameObject.AddComponent<ActionBarController>();

			// Sets funding properties.
			var fundable = gameObject.AddComponent<FundableBuilding>();

			// Sets rushable properties.
			var rushable = gameObject.AddComponent<RushableBuilding>();

			// Used to connect the road
			var streetDetector = gameObject.AddComponent<StreetDetector>();

			// Centers on building when selected.
			var selectCam = gameObject.AddComponent<CenterOnSelect>();
			selectCam.centerOnTap = false;

			gameObject.AddComponent<FranchiseMember>();
			var franchiseFundableBuilding = gameObject.AddComponent<FranchiseFundableBuilding>();

			// Attracts peeps to other buildings
			gameObject.AddComponent<AreaOfEffectBuildingCharger>();

			// For spawning peeps that attract other peeps
			var spawnPeeps = gameObject.AddComponent<SpawnAndAttractPeeps>();

			gameObject.AddComponent<InfoDisplayBuilding>();

			var consumerBehavior = gameObject.AddComponent<BuilderConsumerBuilding>();
			gameObject.AddComponent<CoreDialogController>();

			gameObject.AddComponent<UpgradeableBuilding>();

			gameObject.AddComponent<HouseUpgradeRewardViewActivator>();
			gameObject.AddComponent<NextButtonBuilding>();

			gameObject.AddComponent<BusinessHarvestBonus>();

			gameObject.AddComponent<SVEntityId>();

			var activation = gameObject.AddComponent<AmbientAnimations>();

			// Load values.

			delegateComponent.TouchBehaviors = new List<SVTouchBehavior>
			{
				touchAnimation,
				expansionCompleteDetector,
				holdToEdit,
				streetDetector,
				harvestable,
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

			constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/BusinessSequence").GetComponent<ConstructionStageSequence>();

			buildingRotation.CanBeMirrored = true;

			// The same spawner serves for both funding and rushing.
			harvestable._fundBehavior = spawnPeeps;
			harvestable._rushBehavior = spawnPeeps;

			// Specific settings.

			harvestable._showHarvestPick = true;

			// Fundable, Rushable and the franchise fundable each get their own wrapper, all around
			// the same harvestable.
			fundable.fundableBuilding = new Fundable(harvestable);
			rushable.rushableBuilding = new Rushable(harvestable);

			selectCam.offset = Vector2.zero;
			selectCam.forceCamera = false;
			selectCam.zoomCamera = false;
			selectCam.zoomTo = 1f;

			franchiseFundableBuilding.fundableBuilding = new Fundable(harvestable);

			spawnPeeps._numPeepsToAttract = 7;
			spawnPeeps._radius = 100;
			spawnPeeps._run = true;

			consumerBehavior.SetConsumer(new BuilderConsumer(constructable));

			// The condition is read each time it's checked, so ambient animations follow the
			// harvestable's current state, not its state at Awake.
			activation.CustomActiveCondition = () => harvestable.IsActive;
		}
	}
}
