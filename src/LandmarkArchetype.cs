/*
 * Sets up a landmark entity when it wakes. Visit mode keeps only a mesh-merge component. Otherwise
 * it adds the full set of building components and wires them together. Touch behaviors are listed
 * in a fixed order, the construction sequence is loaded from a prefab, and builder consumption
 * wraps the constructable building. Rotation mode comes from a public field, and ambient
 * animations run only once the landmark is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LandmarkArchetype : MonoBehaviour
{
	/// <summary>
	/// This is read inside Awake, which runs during AddComponent, so it must be set on the prefab
	/// beforehand to have any effect.
	/// </summary>
	public bool UseFourSidedRotation = false;
	
	private void Awake()
	{
		if(SVVisitModeManager.VisitMode)
		{
			// Disable all components except what we need
			SVComponentUtil.DisableAllComponents(this.gameObject);
			
			// Reenable what we need
			MeshMergeableBuilding mesh = gameObject.AddComponent<MeshMergeableBuilding>();
			
			// Returning here skips every component, setting and touch route below.
			return;
		}
		
		// Standard scripts
		SVTouchDelegate			t = gameObject.AddComponent<SVTouchDelegate>();
		MeshMergeableBuilding 	m = gameObject.AddComponent<MeshMergeableBuilding>();
		VertexAnimator 			v = gameObject.AddComponent<VertexAnimator>();
		TouchAnimation			a = gameObject.AddComponent<TouchAnimation>();
		HoldToEdit				h = gameObject.AddComponent<HoldToEdit>();
		ResourceSpawner 		r = gameObject.AddComponent<ResourceSpawner>();
		ConstructableBuilding	o = gameObject.AddComponent<ConstructableBuilding>();
		BuildingRotation		l = gameObject.AddComponent<BuildingRotation>();
		ActionBarController		n = gameObject.AddComponent<ActionBarController>();
		ExpansionCompleteDetector e = gameObject.AddComponent<ExpansionCompleteDetector>();
		InfoDisplayBuilding		i = gameObject.AddComponent<InfoDisplayBuilding>();
		CenterOnSelect			c = gameObject.AddComponent<CenterOnSelect>();
		BuilderConsumerBuilding b = gameObject.AddComponent<BuilderConsumerBuilding>();
		LandmarkBuilding		f = gameObject.AddComponent<LandmarkBuilding>();
		LandmarkPeepAnimator	p = gameObject.AddComponent<LandmarkPeepAnimator>();
		
		// Entity Id
		gameObject.AddComponent<SVEntityId>();
		AmbientAnimations aa = gameObject.AddComponent<AmbientAnimations>();
		
		t.TouchBehaviors 	= new List<SVTouchBehavior>{a, e, h, c, f, n};
		t.Type = TouchDelegateType.entity;
		t.visitEnabled = false;
		t.SwallowTaps = true;
		
		a.animClip = null;
		a.animTarget = null;
		a.shouldUseAnim = true;
		a.particleOnTouch = null;

		c.offset = new Vector2(0.0f, 0.0f);
		c.forceCamera = false;
		c.zoomCamera = false;
		c.zoomTo = 0f;
		
		// GetComponent is called on the loaded prefab itself, so the building refers to the
		// prefab's sequence component.
		o._constructionStageSequence = SVAssetManager.Load<GameObject>("Prefabs/ConstructionSequences/LandmarkSequence").GetComponent<ConstructionStageSequence>();
		
		// The consumer wraps o, so the constructable building must be added before this line.
		b.SetConsumer(new BuilderConsumer(o));
		
		// Only one mode is on: with the default false, mirroring is allowed, and with true,
		// 90-degree turns are allowed.
		l.CanBeMirrored = !UseFourSidedRotation;
		l.CanBeRotatedBy90DegreeIncrements = UseFourSidedRotation;
		
		// The lambda captures f, so unlock state is checked each time the condition is called, not
		// fixed at Awake.
		aa.CustomActiveCondition = () => f.IsUnlocked;
	}
}
