/*
 * Assembles a festival building's components in Awake and wires them together. Visit mode keeps a
 * few listed components, disables the rest and adds a reduced set that ends with a
 * VisitActionFestival. Outside visit mode the full set is added. Taps are routed through
 * animation, lock, festival and build menu. The rebuild, rush and builder-consumer objects are
 * then chained from the festival component.
 */
using System;
using UnityEngine;

public class FestivalBuildingArchetype : MonoBehaviour
{
    // Use this for initialization
    private void Awake()
    {
        if (SVVisitModeManager.VisitMode)
        {
            // These four types go to DisableAllComponents as the blackList, whereas the bus stop
            // passes null.
            Type[] blackList = { typeof(BoxCollider), typeof(PickDisplay), typeof(SVDataScript), typeof(FestivalBuildingState) };
            SVComponentUtil.DisableAllComponents(gameObject, blackList);               

            //No need to add Visitable, BuildMenu, or CoreDialogContoller
            gameObject.AddComponent<MeshMergeableBuilding>();
            gameObject.AddComponent<SVEntityId>();
            gameObject.AddComponent<SVTouchDelegate>();
            gameObject.AddComponent<VertexAnimator>();
            gameObject.AddComponent<TouchAnimation>();
            gameObject.AddComponent<FestivalBuilding>();
            VisitActionFestival visitActionFestival = gameObject.AddComponent<VisitActionFestival>();
            // Setup is called straight after AddComponent, so it runs during this Awake.
            visitActionFestival.Setup();
        }
        else
        {
            SVTouchDelegate tDelegate = gameObject.AddComponent<SVTouchDelegate>();
            gameObject.AddComponent<VertexAnimator>();
            TouchAnimation anim = gameObject.AddComponent<TouchAnimation>();

            gameObject.AddComponent<ResourceSpawner>();
            gameObject.AddComponent<MeshMergeableBuilding>();
            FeatureLock fl = gameObject.AddComponent<FeatureLock>();
            gameObject.AddComponent<HouseUpgradeRewardViewActivator>();
            ActionBarController buildMenu = gameObject.AddComponent<ActionBarController>();
            BuilderConsumerBuilding bcb = gameObject.AddComponent<BuilderConsumerBuilding>();
            gameObject.AddComponent<CoreDialogController>();
            FestivalBuilding festival = gameObject.AddComponent<FestivalBuilding>();
            RebuildableBuilding rb = gameObject.AddComponent<RebuildableBuilding>();
            RushableBuilding rushb = gameObject.AddComponent<RushableBuilding>();
            gameObject.AddComponent<SVEntityId>();

            

            // The order here is animation, lock, festival, then build menu; the spawner and
            // rebuild components are not touch behaviours.
            tDelegate.TouchBehaviors = new System.Collections.Generic.List<SVTouchBehavior>
                {
                    anim,
                    fl,
                    festival,
                    buildMenu
                };

            tDelegate.Type = TouchDelegateType.entity;
            tDelegate.visitEnabled = false;
            tDelegate.SwallowTaps = true;

            anim.animClip = null;
            anim.animTarget = null;
            anim.shouldUseAnim = true;
            anim.particleOnTouch = null;

            // Rebuildable wraps the festival, and Rushable and BuilderConsumer both wrap that
            // Rebuildable. All three components must therefore already be added before this chain
            // is built.
            rb.rebuildableBuilding = new Rebuildable(festival);
            rushb.rushableBuilding = new Rushable(rb);
            bcb.SetConsumer(new BuilderConsumer(rb));
        }
    }
}
