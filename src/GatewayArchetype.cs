/*
 * Configures a gateway building at Awake by attaching and wiring its components in code. In visit
 * mode it disables the object's existing components and adds only MeshMergeableBuilding, so the
 * building is shown without its gateway behaviour; otherwise it adds the touch, construction,
 * builder, dialog and gateway components and sets their fields.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets up the components of a gateway building.
/// </summary>
public class GatewayArchetype : MonoBehaviour 
{
	void Awake()
	{
		if (SVVisitModeManager.VisitMode) {
			SVComponentUtil.DisableAllComponents (this.gameObject);
		
			this.gameObject.AddComponent<MeshMergeableBuilding> ();
			return;
		}

		// Add desired components
		SVTouchDelegate SVTouchDelegate = gameObject.AddComponent<SVTouchDelegate>();

		// these behaviors must be added _after_ SVTouchDelegate for LayoutMode to work
		TouchAnimation animationResponder = gameObject.AddComponent<TouchAnimation>();
		gameObject.AddComponent<MeshMergeableBuilding>();
		gameObject.AddComponent<ResourceSpawner>();
		gameObject.AddComponent<ResourceGranterBuilding>();
		ConstructableBuilding constructable = gameObject.AddComponent<ConstructableBuilding>();
		CenterOnSelect centerOn = gameObject.AddComponent<CenterOnSelect>();
		BuilderConsumerBuilding builderConsumer = gameObject.AddComponent<BuilderConsumerBuilding>();
		gameObject.AddComponent<CoreDialogController>();
		GatewayBuilding gatewayBuilding = gameObject.AddComponent<GatewayBuilding>();

		// Initialize components
		SVTouchDelegate.TouchBehaviors = new List<SVTouchBehavior>{ animationResponder, gatewayBuilding };
		SVTouchDelegate.Type = TouchDelegateType.entity;
		SVTouchDelegate.visitEnabled = false;
		SVTouchDelegate.SwallowTaps = true;

		animationResponder.animClip = null;
		animationResponder.animTarget = null;
		animationResponder.shouldUseAnim = true;
		animationResponder.particleOnTouch = null;
		// The construction stages come from a fixed prefab loaded by path, which must carry a
		// ConstructionStageSequence component.
		constructable._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/GatewaySequence").GetComponent<ConstructionStageSequence>();

		centerOn.offset = Vector2.zero;
		centerOn.forceCamera = false;
		centerOn.zoomCamera = false;
		centerOn.zoomTo = 0;

		// The builder consumer wraps this object's ConstructableBuilding.
		builderConsumer.SetConsumer( new BuilderConsumer(constructable) );
	}
}
