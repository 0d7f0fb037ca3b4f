/*
 * Sets up a job board entity when it wakes. In visit mode it turns off every component and adds
 * only a mesh-merge component. Otherwise it reads the existing JobBoardController, adds the
 * standard building components and an entity id, and routes the touch delegate's behaviors to the
 * touch animation, feature lock and controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JobBoardArchetype : MonoBehaviour
{
	private void Awake()
	{
		if(SVVisitModeManager.VisitMode)
		{
			// Disable all components except what we need
			SVComponentUtil.DisableAllComponents(this.gameObject);
			
			// Reenable what we need
			MeshMergeableBuilding mesh = gameObject.AddComponent<MeshMergeableBuilding>();
			
			// Returning here leaves out the touch, animation, spawner and entity id components
			// added below.
			return;
		}
		
		// Custom scripts
		JobBoardController 		c = gameObject.GetComponent<JobBoardController>();
		
		// Standard scripts
		MeshMergeableBuilding 	m = gameObject.AddComponent<MeshMergeableBuilding>();
		SVTouchDelegate			t = gameObject.AddComponent<SVTouchDelegate>();
		VertexAnimator			v = gameObject.AddComponent<VertexAnimator>();
		ResourceSpawner 		r = gameObject.AddComponent<ResourceSpawner>();
		TouchAnimation			a = gameObject.AddComponent<TouchAnimation>();
		FeatureLock				fl = gameObject.AddComponent<FeatureLock>();
		
		// Entity Id
		gameObject.AddComponent<SVEntityId>();
		
		// The controller is found with GetComponent rather than added, so it must already be on
		// the object or this list holds null.
		t.TouchBehaviors 	= new List<SVTouchBehavior>{a, fl, c};
		t.Type = TouchDelegateType.entity;
		t.visitEnabled = false;
		t.SwallowTaps = true;

		a.animClip = null;
		a.animTarget = null;
		a.shouldUseAnim = true;
		a.particleOnTouch = null;
	}
}
