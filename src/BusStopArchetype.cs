/*
 * Assembles a bus stop's behaviour at runtime in Awake, choosing the components by visit mode. In
 * visit mode, it disables existing components and adds only mesh merging. Otherwise it adds the
 * controller, touch handling, spawning, locking, id and camera components. It then routes taps to
 * the animation, lock and controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BusStopArchetype : MonoBehaviour
{
    // Use this for initialization
    private void Awake()
    {
        if (SVVisitModeManager.VisitMode == true)
        {
            // Unlike the festival building, no blackList is passed here.
            SVComponentUtil.DisableAllComponents(gameObject, null);
            
            gameObject.AddComponent<MeshMergeableBuilding>();
        }
        else
        {
            gameObject.AddComponent<MeshMergeableBuilding>();
            BusStopController busController = gameObject.AddComponent<BusStopController>();
            SVTouchDelegate touchDelegate = gameObject.AddComponent<SVTouchDelegate>();
            gameObject.AddComponent<VertexAnimator>();

            ResourceSpawner spawner = gameObject.AddComponent<ResourceSpawner>();
            TouchAnimation anim = gameObject.AddComponent<TouchAnimation>();
            FeatureLock fl = gameObject.AddComponent<FeatureLock>();
            gameObject.AddComponent<SVEntityId>();
            gameObject.AddComponent<BusStopCameraController>();
             
            // Only these three receive taps; the spawner, animator and camera controller are not
            // touch behaviours.
            touchDelegate.TouchBehaviors = new List<SVTouchBehavior>
            {
                anim,
                fl,
                busController
            };
            
            touchDelegate.Type = TouchDelegateType.entity;
            touchDelegate.visitEnabled = false;
            touchDelegate.SwallowTaps = true;

            // The touch animation is enabled with no clip, target or particle assigned here.
            anim.animClip = null;
            anim.animTarget = null;
            anim.shouldUseAnim = true;
            anim.particleOnTouch = null;
        }
    }
}
