using System.Collections.Generic;
using UnityEngine;

public class CivicArchetype : MonoBehaviour
{
	/// <summary>
	/// Returns the proto data named by this object's SVDataScript, or null when there is no data
	/// script.
	/// </summary>
	ProtoData GetData()
	{
		var dataScript = GetComponent<SVDataScript>();
		if (dataScript == null) { return null; }
		return SVProtoDatabase.GetDataByTypeAndId<ProtoData>(dataScript.ProtoInstanceName);
	}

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
			// Same type list as the business visit branch. Parts added after this call aren't
			// switched off by it.
			SVComponentUtil.DisableAllComponents(gameObject, types);
			
			// Mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();
			gameObject.AddComponent<SVEntityId>();
			gameObject.AddComponent<SVTouchDelegate>();
			gameObject.AddComponent<VertexAnimator>();
			gameObject.AddComponent<TouchAnimation>();
			var visitRewardAction = gameObject.AddComponent<VisitActionReward>();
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

			// Fetched, not added: ProductionBuilding must already be on the object, since its idle
			// effect is read below without a null check. It also takes the camera's and action
			// bar's place in the touch list.
			var productionBuilding = gameObject.GetComponent<ProductionBuilding>();

			// Used to connect the road
			var streetDetector = gameObject.AddComponent<StreetDetector>();

			// Centers on building when selected.
			var selectCam = gameObject.AddComponent<CenterOnSelect>();

			// For spawning peeps that attract other peeps
			var spawnPeeps = gameObject.AddComponent<SpawnAndAttractPeeps>();

			gameObject.AddComponent<InfoDisplayBuilding>();

			var consumerBehavior = gameObject.AddComponent<BuilderConsumerBuilding>();
			gameObject.AddComponent<CoreDialogController>();

			// Allows structure to be upgraded.
			gameObject.AddComponent<UpgradeableBuilding>();

			// Allows show upgrade rewards.
			gameObject.AddComponent<ProductionUpgradeRewardViewActivator>();

			gameObject.AddComponent<NextButtonBuilding>();

			// Gives specialist level information
			gameObject.AddComponent<SpecialistInfoBuilding>();

			gameObject.AddComponent<ProductionCraftingSoundController>();

			gameObject.AddComponent<SVEntityId>();

			// A null result fails the "is" test, so a building without data gets no resource
			// granter. One whose grantedResources is null gets none either.
			var data = GetData();
			if (data is IProtoResourceGranter && (data as IProtoResourceGranter).grantedResources != null)
			{
				gameObject.AddComponent<ResourceGranterBuilding>();
			}

			// Load values.

			delegateComponent.TouchBehaviors = new List<SVTouchBehavior>
			{
				touchAnimation,
				expansionCompleteDetector,
				holdToEdit,
				streetDetector,
				productionBuilding,
			};

			delegateComponent.Type = TouchDelegateType.entity;
			delegateComponent.visitEnabled = false;
			delegateComponent.SwallowTaps = true;

			// Loads the default idle effect only when the prefab set none, so a prefab's own
			// effect is kept.
			if (productionBuilding.idleVfxPrefab == null)
			{
				productionBuilding.idleVfxPrefab = SVAssetManager.Load<GameObject>("Prefabs/FX/vfx_zzz");
			}

			touchAnimation.animClip = null;
			touchAnimation.animTarget = null;
			touchAnimation.shouldUseAnim = true;
			touchAnimation.particleOnTouch = null;

			constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/CivicSequence").GetComponent<ConstructionStageSequence>();

			buildingRotation.CanBeMirrored = true;

			// centerOnTap isn't set here, so it keeps its default. CenterOnSelect is also left out
			// of the touch list.
			selectCam.offset = Vector2.zero;
			selectCam.forceCamera = false;
			selectCam.zoomCamera = false;
			selectCam.zoomTo = 1f;

			spawnPeeps._numPeepsToAttract = 7;
			spawnPeeps._radius = 100;
			spawnPeeps._run = true;

			consumerBehavior.SetConsumer(new BuilderConsumer(constructable));
		}
	}
}
