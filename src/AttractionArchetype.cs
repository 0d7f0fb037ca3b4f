using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assembles an attraction's parts in Awake. Unlike achievement and business buildings it gets no
/// expansion detector, and it adds a loot deck, a mastery tracker and a market buy part.
/// </summary>
public class AttractionArchetype : MonoBehaviour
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

			// Sets rotation clip.
			var buildingRotation = gameObject.AddComponent<BuildingRotation>();

			// Makes the building's mesh mergeable.
			gameObject.AddComponent<MeshMergeableBuilding>();

			// Allows structure to be built.
			var constructable = gameObject.AddComponent<ConstructableBuilding>();

			// Allows structure to be upgraded.
			gameObject.AddComponent<UpgradeableBuilding>();

			// Centers camera on selected.
			var selectCam = gameObject.AddComponent<CenterOnSelect>();
			// The camera still doesn't center on tap. Unlike the other kinds it zooms to 0.3 with
			// a (-25, 25) offset, set below.
			selectCam.centerOnTap = false;

			// Shows action bar when tapped.
			gameObject.AddComponent<ActionBarController>();

			// For spawning peeps that attract other peeps
			var spawnPeeps = gameObject.AddComponent<SpawnAndAttractPeeps>();

			var consumerBehavior = gameObject.AddComponent<BuilderConsumerBuilding>();

			// Makes people work here.
			var attractionController = gameObject.AddComponent<AttractionController>();
			// No values are set on the loot deck or mastery tracker here, so both run with their
			// own defaults.
			gameObject.AddComponent<LootDeck>();
			gameObject.AddComponent<MasteryTracker>();

			// Can see peeps waiting for people.
			var productionLootDeckBuilding = gameObject.AddComponent<ProductionLootDeckBuilding>();

			// Used to connect the road
			var streetDetector = gameObject.AddComponent<StreetDetector>();

			// Used to buy pickable resources that are stored here
			gameObject.AddComponent<MarketBuyEnabled>();

			gameObject.AddComponent<SVEntityId>();

			// Load values.

			delegateComponent.TouchBehaviors = new List<SVTouchBehavior>
			{
				touchAnimation,
				holdToEdit,
				streetDetector,
				productionLootDeckBuilding,
				selectCam,
				attractionController
			};

			delegateComponent.Type = TouchDelegateType.entity;
			delegateComponent.visitEnabled = false;
			delegateComponent.SwallowTaps = true;

			touchAnimation.animClip = null;
			touchAnimation.animTarget = null;
			touchAnimation.shouldUseAnim = true;
			touchAnimation.particleOnTouch = null;

			buildingRotation.CanBeMirrored = true;

			constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/BusinessSequence").GetComponent<ConstructionStageSequence>();

			selectCam.offset = new Vector2(-25, 25);
			selectCam.forceCamera = false;
			selectCam.zoomCamera = true;
			selectCam.zoomTo = 0.3f;

			// Attracts 15 peeps within the same radius of 100 that other kinds use with 7.
			spawnPeeps._numPeepsToAttract = 15;
			spawnPeeps._radius = 100;
			spawnPeeps._run = true;

			consumerBehavior.SetConsumer(new BuilderConsumer(constructable));

			// Pick name used when goods are ready, given as it stands.
			productionLootDeckBuilding._goodsReadyPickName = "collectAttractionPeep";
		}
	}
}
