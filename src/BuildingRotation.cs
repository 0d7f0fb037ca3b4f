/*
 * Rotates or mirrors a building in place by rewriting the local transforms of its direct children
 * and the centers and sizes of its own box colliders, then updates the obstruction footprint and
 * raises Changed. SetState drives every change to State. For each child and collider it first
 * undoes the orientation last applied and then applies the new one. So the per-child entries in
 * originalTransformMap and the component's State must stay in step with what is actually on the
 * objects. CycleState steps through the allowed states and plays a rotate animation when a
 * VertexAnimator exists. The orientation is saved and restored through the blob callbacks as an
 * integer under the key "s".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingRotation : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2 {
    /// <summary>
    /// Raised at the end of SetState, after the children, colliders and obstruction footprint have
    /// been updated. It is not raised when the requested state equals the current one.
    /// </summary>
    public event EventHandler<BuildingRotationEventArgs> Changed;

    /// <summary>
    /// Saved as its integer value, so reordering or inserting members changes what existing saves
    /// restore to. In this component Mirrored gives exactly the same child transforms, collider
    /// layout and footprint as Clockwise90. The two differ only in how CycleState moves on from
    /// them and in the direction of the rotate animation.
    /// </summary>
    public enum OrientationState {
        Identity,
        Clockwise90,
        Clockwise180,
        Clockwise270,
        Mirrored,
    }

    // State has to be gettable in order to support Blob Callbacks
    public OrientationState State { get; private set; }

    /// <summary>
    /// Both flags are read only by CycleState when leaving Identity, and rotation takes precedence
    /// if both are set. SetState itself ignores them.
    /// </summary>
    public bool CanBeMirrored;
    public bool CanBeRotatedBy90DegreeIncrements;

    /// <summary>
    /// Per-child bookkeeping: the orientation last applied to that child, and whether it carries
    /// particles. Carrying particles limits ApplyOrientationToTransform to moving the child.
    /// </summary>
    class TransformInfo {
        public OrientationState State;
        public readonly bool HasParticleSystem;

        public TransformInfo(Transform transform) {
            State = OrientationState.Identity;
            // Computed once, when the child is first oriented, so particle components added
            // afterwards are not picked up.
            HasParticleSystem = (SVGameObjectUtil.GetComponentInChildren<ParticleSystem>(transform.gameObject) != null) ||
                (SVGameObjectUtil.GetComponentInChildren<ParticleBatchComponent>(transform.gameObject) != null);
        }
    }

    /// <summary>
    /// Keyed by direct child Transform and filled lazily. Despite the name, it holds each child's
    /// last applied orientation rather than its original pose. The undo step relies on that entry
    /// matching the child's current transform.
    /// </summary>
    private Dictionary<Transform, TransformInfo> originalTransformMap = new Dictionary<Transform, TransformInfo>();

    /// <summary>
    /// Writes nothing for Identity, so an unrotated building saves an empty dictionary and restores
    /// to the Identity default.
    /// </summary>
    BlobSaveDictionary IUserBlobCallbacks2.GetBlobDataToSave() {
        BlobSaveDictionary dict = new BlobSaveDictionary();
        if (State != OrientationState.Identity)
            dict.Add("s", (int)State);
        return dict;
    }

    void IUserBlobCallbacks2.RestoreFromBlobData(Dictionary<string, object> dict) {
        // A missing "s" falls back to Identity.
        OrientationState state = (OrientationState)dict.GetOrDefaultInt32("s", (int)OrientationState.Identity);

        // If a save has "rotate", it was mirrored
        if (dict.ContainsKey("rotate"))
            state = OrientationState.Mirrored;

        // Goes through SetState so children, colliders and footprint are rebuilt. A restored
        // Identity on a fresh building returns early with nothing to do.
        SetState(state);
    }

    /// <summary>
    /// Registration is skipped when no game manager instance exists.
    /// </summary>
    public void Awake() {
        SVGameManager gameManager = SVGameManager.Instance;
        if (gameManager != null) {
            gameManager.RegisterComponentForUserBlob(this);
        }
    }

    /// <summary>
    /// Uses the component's current State as the orientation to undo, so SetState must call this
    /// before it assigns State. Each center mapping is its own inverse, which is why undo and apply
    /// share the same formulas. For example, under Clockwise90 the center (1, 0, 2) becomes (-2, 0,
    /// -1), and mapping again gives back (1, 0, 2).
    /// </summary>
    private void ApplyOrientationToCollider(BoxCollider collider, OrientationState newState) {
        Vector3 localCenter = collider.center;
        Vector3 scale = collider.size;


        //Undo the STARTING rotation
        switch (State) {
        default:
        case OrientationState.Identity:
            // Do nothing for identity
            break;

        case OrientationState.Clockwise90:
            localCenter = new Vector3(-localCenter.z, localCenter.y, -localCenter.x);
            break;

        case OrientationState.Clockwise180:
            localCenter = new Vector3(-localCenter.x, localCenter.y, -localCenter.z);
            break;

        case OrientationState.Clockwise270:
            localCenter = new Vector3(localCenter.z, localCenter.y, localCenter.x);
            break;

        case OrientationState.Mirrored:
            localCenter = new Vector3(-localCenter.z, localCenter.y, -localCenter.x);
            break;
        }

        // Quarter-turn states and Mirrored swap the X and Z extents, and swapping twice restores
        // them. For example, size (4, 3, 2) becomes (2, 3, 4) and back.
        switch (State) {
        case OrientationState.Clockwise90:
        case OrientationState.Clockwise270:
        case OrientationState.Mirrored:
            scale = new Vector3(scale.z, scale.y, scale.x);
            break;
        default:
            // Nothing to do
            break;
        }


        //Apply the ENDING orientation
        switch (newState) {
        default:
        case OrientationState.Identity:
            // Do nothing for identity
            break;

        case OrientationState.Clockwise90:
            localCenter = new Vector3(-localCenter.z, localCenter.y, -localCenter.x);
            break;

        case OrientationState.Clockwise180:
            localCenter = new Vector3(-localCenter.x, localCenter.y, -localCenter.z);
            break;

        case OrientationState.Clockwise270:
            localCenter = new Vector3(localCenter.z, localCenter.y, localCenter.x);
            break;

        case OrientationState.Mirrored:
            localCenter = new Vector3(-localCenter.z, localCenter.y, -localCenter.x);
            break;
        }

        switch (newState) {
        case OrientationState.Clockwise90:
        case OrientationState.Clockwise270:
        case OrientationState.Mirrored:
            scale = new Vector3(scale.z, scale.y, scale.x);
            break;
        default:
            // Nothing to do
            break;
        }

        collider.center = localCenter;
        collider.size = scale;
    }

    /// <summary>
    /// Brings a child from its recorded orientation to newState in two steps: it undoes the
    /// recorded one, then applies the new one to the child's current local position, Euler angles
    /// and scale. The quarter-turn states and Mirrored flip local scale X and shift yaw. For
    /// example, going from Identity to Clockwise90 turns position (1, 0, 2) into (-2, 0, -1), yaw
    /// 30 into -60 and scale X 1 into -1. Going back reverses each of these.
    /// </summary>
    public void ApplyOrientationToTransform(Transform childTransform, OrientationState newState) {
        TransformInfo info;
        if (!originalTransformMap.TryGetValue(childTransform, out info)) {
            // This is the first time we're fiddling with this child object, store away its pre-fiddled 
            // state so that we can fiddle from the previous state until we're all back to where we started.
            originalTransformMap[childTransform] = info = new TransformInfo(childTransform);
        }

        // Read from the live transform, so any pose change made to the child elsewhere is kept and
        // carried through the undo and apply steps.
        Vector3 localPos = childTransform.localPosition;
        Vector3 localEuler = childTransform.localEulerAngles;
        Vector3 localScale = childTransform.localScale;

        // Undo the state that was there when we started
        switch (info.State) {
        default:
        case OrientationState.Identity:
            // Do nothing for identity
            break;

        case OrientationState.Clockwise90:
            localScale.x = -localScale.x; // Mirror Hack: Undo last mirroring
            localEuler.y = localEuler.y + 90; // Un-Clockwise90
            localPos = new Vector3(-localPos.z, localPos.y, -localPos.x); // Reverse last rotation
            break;

        // Half turns leave scale X alone; only the quarter-turn states and Mirrored carry the X
        // flip.
        case OrientationState.Clockwise180:
            localEuler.y = localEuler.y - 180; // Un-Clockwise180
            localPos = new Vector3(-localPos.x, localPos.y, -localPos.z); // Reverse last rotation
            break;

        case OrientationState.Clockwise270:
            localScale.x = -localScale.x; // Mirror Hack: Undo last mirroring
            localEuler.y = localEuler.y + 270; // Un-Clockwise270
            localPos = new Vector3(localPos.z, localPos.y, localPos.x); // Reverse last rotation
            break;

        case OrientationState.Mirrored:
            localScale.x = -localScale.x; // Mirror Hack: Undo last mirroring
            localEuler.y = localEuler.y + 90;  // Mirror Hack: Undo last mirroring
            localPos = new Vector3(-localPos.z, localPos.y, -localPos.x); // Reverse last rotation
            break;
        }

        // Now apply the new state
        switch (newState) {
        default:
        case OrientationState.Identity:
            // Do nothing for identity
            break;

        case OrientationState.Clockwise90:
            localScale.x = -localScale.x; // Mirror Hack
            localEuler.y = localEuler.y - 90; // Clockwise90
            localPos = new Vector3(-localPos.z, localPos.y, -localPos.x); 
            break;

        case OrientationState.Clockwise180:
            localEuler.y = localEuler.y + 180; // Clockwise180
            localPos = new Vector3(-localPos.x, localPos.y, -localPos.z); 
            break;

        case OrientationState.Clockwise270:
            localScale.x = -localScale.x; // Mirror Hack
            localEuler.y = localEuler.y - 270; // Clockwise270
            localPos = new Vector3(localPos.z, localPos.y, localPos.x); 
            break;

        case OrientationState.Mirrored:
            localScale.x = -localScale.x; // Mirror Hack
            localEuler.y = localEuler.y - 90; // Mirror Hack
            localPos = new Vector3(-localPos.z, localPos.y, -localPos.x);
            break;
        }

        // Recorded even for particle children whose rotation and scale were left untouched, so the
        // next call undoes from this state.
        info.State = newState;

        // Put the new state into effect
        if (info.HasParticleSystem) {
            // We dare not scale a particle system if we once used mirror hacking (scale x = -1) to orient our child 
            // models, since our hack translates into messed-up alpha values in our random fields channels.
            childTransform.localPosition = localPos;
        } else {
            childTransform.localScale = localScale;
            childTransform.localEulerAngles = localEuler;
            childTransform.localPosition = localPos;
        }
    }

    /// <summary>
    /// A same-state call returns with no side effects and no event. Only direct children are
    /// visited, so grandchildren move with their parents rather than being oriented themselves.
    /// </summary>
    public void SetState(OrientationState state) {
        if (State == state)
            return;

        // Rotate the children
        for (int i = 0; i < transform.childCount; ++i) {
            Transform childTransform = transform.GetChild(i);
            ApplyOrientationToTransform(childTransform, state);
        }

        // Rotate our box colliders
        BoxCollider[] boxList = GetComponents<BoxCollider>();
        // Only colliders on this GameObject are adjusted; colliders on children follow their child
        // transforms.
        foreach (BoxCollider box in boxList) {
            if (box != null) {
                ApplyOrientationToCollider(box, state);
            }
        }

        // Assigned after the colliders are done, because ApplyOrientationToCollider reads the old
        // State to undo it. It must come before the footprint check, because
        // IsFootprintRotated90Degrees reads the new one.
        State = state;

        bool isBuildingRotated = IsFootprintRotated90Degrees;

        // Update SVObstruction if it's present - this updates the footprint
        SVObstruction obstruction = GetComponent<SVObstruction>();
        // The obstruction is told only when its rotated flag actually flips. For example,
        // Clockwise90 to Clockwise180 calls SetIsRotated(false), while Clockwise90 to Mirrored
        // calls nothing.
        if (obstruction != null && obstruction.isRotated != isBuildingRotated) {
            obstruction.SetIsRotated(isBuildingRotated);
        }

        if (Changed != null) {
            Changed(this, new BuildingRotationEventArgs(this));
        }
    }

    /// <summary>
    /// When quarter turns are allowed, the order from Identity is Clockwise90, Clockwise180,
    /// Clockwise270 and back to Identity. Otherwise Identity and Mirrored alternate. The flags are
    /// not checked again once the building is out of Identity.
    /// </summary>
    public void CycleState() {
        switch (State) {
        case OrientationState.Identity:
            if (CanBeRotatedBy90DegreeIncrements) {
                SetState(OrientationState.Clockwise90);
            }
            else if (CanBeMirrored) {
                SetState(OrientationState.Mirrored);
            }
            else {
                // Returns before the animation block, so a building that can neither rotate nor
                // mirror does not animate.
                return; // can't do anything;
            }
            break;
        case OrientationState.Mirrored:
            SetState(OrientationState.Identity);
            break;
        case OrientationState.Clockwise90:
            SetState(OrientationState.Clockwise180);
            break;
        case OrientationState.Clockwise180:
            SetState(OrientationState.Clockwise270);
            break;
        case OrientationState.Clockwise270:
            SetState(OrientationState.Identity);
            break;
        }

        // Play a rotate animation if it's available
        VertexAnimator animator = GetComponent<VertexAnimator>();
        if (animator != null) {
            VertexAnimationDataParams animationParams = new VertexAnimationDataParams();
            // The animation plays inverted for every state reached except Mirrored.
            animationParams.invertAnimation = State != OrientationState.Mirrored;
            animator.PlayAnimation(
                VertexAnimationConstants.Instance.RotateAnimationData,
                animationParams,
                true);
        }
    }

    /// <summary>
    /// True exactly for the states whose collider sizes have X and Z swapped.
    /// </summary>
    public bool IsFootprintRotated90Degrees {
        get {
            switch (State) {              
                case OrientationState.Clockwise90:
                case OrientationState.Clockwise270:
                case OrientationState.Mirrored:
                    return true;
                case OrientationState.Identity:
                case OrientationState.Clockwise180:
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Looks only at the object and its immediate parent, and returns null if neither has the
    /// component; deeper ancestors are not searched.
    /// </summary>
    public static BuildingRotation GetComponentOnGameObjectOrParent(GameObject gameObject) {
        BuildingRotation buildingRotation = gameObject.GetComponent<BuildingRotation>();

        // may be a child object? Check its parent
        if (buildingRotation == null && gameObject.transform.parent != null)
            buildingRotation = gameObject.transform.parent.GetComponent<BuildingRotation>();

        return buildingRotation;
    }

    /// <summary>
    /// Applies the same position mapping used for children, and Identity returns the input
    /// untouched. In world space it turns the point about transform.position only, ignoring this
    /// object's own rotation and scale. For example, with position (10, 0, 10) under Clockwise90,
    /// point (11, 0, 12) becomes offset (1, 0, 2), then (-2, 0, -1), then (8, 0, 9).
    /// </summary>
    public Vector3 TransformPoint(Vector3 pos, bool isInWorldSpace) {
        if (State == OrientationState.Identity)
            return pos;

        if (isInWorldSpace)
            pos = pos - transform.position;

        switch (State) {
            case OrientationState.Clockwise90:
                pos = new Vector3(-pos.z, pos.y, -pos.x);
                break;
            case OrientationState.Clockwise180:
                pos = new Vector3(-pos.x, pos.y, -pos.z);
                break;
            case OrientationState.Clockwise270:
                pos = new Vector3(pos.z, pos.y, pos.x);
                break;            
            case OrientationState.Mirrored:
                pos = new Vector3(-pos.z, pos.y, -pos.x);
                break;
        }

        if (isInWorldSpace)
            pos = pos + transform.position;

        return pos;
    }    
}
