/*
 * Manages named sets of slot transforms on a building where peeps are placed to play an animation,
 * and tracks which object has claimed each slot, keyed by the slot transform's name. A caller
 * picks a free slot with GetRandomOpenSlot, claims it with ClaimSlot, places the object with
 * BehaveAtSlot and frees it with ReleaseSlot. When this building moves to a new cell or is
 * rotated, every claimed peep is despawned and all claims are dropped. Whether a set is usable
 * depends on the building state of a PickDisplay on the same object.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public class BehaviorSlotSet
{
    public string name = "peepSlot";
    public string animName;
    public float minDuration;
    public float maxDuration;

    [SerializeField][EnumMask]
    protected BuildingState _requiredStates;

    private List<Transform> _slotTransforms = new List<Transform>();

    public List<Transform> SlotTransforms
    {
        get
        {
            return _slotTransforms;
        }
    }

    /// <summary>
    /// An empty mask makes the set always active; otherwise one shared flag is enough, so a mask of
    /// two flags is active when the state holds either of them.
    /// </summary>
    public bool IsActive(PickDisplay pickDisplay)
    {
        return _requiredStates == 0 || (_requiredStates & pickDisplay.State) != 0;
    }
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
[RequireComponent(typeof(ModelReference))]
public class BehaviorSlotSets : MonoBehaviour
{
    public const string DEFAULT_SLOT_NAME = "peepSlot";

    [SerializeField]
    protected BehaviorSlotSet[] _slotSets;

    protected Dictionary<string, GameObject> _behaviorSlotClaims;

    private PickDisplay _pickDisplay;

    public int NumSlotSets
    {
        get
        {
            if(_slotSets == null)
            {
                return 0;
            }
            return _slotSets.Length;
        }
    }

    public BehaviorSlotSet GetSlotSet(string name = DEFAULT_SLOT_NAME)
    {
        BehaviorSlotSet result = null;
        if (_slotSets != null)
        {
            for (int i = 0; i < _slotSets.Length; i++)
            {
                if (_slotSets[i].name == name)
                {
                    result = _slotSets[i];
                    break;
                }
            }
        }
        return result;
    }

    public BehaviorSlotSet GetSlotSet(int index)
    {
        if(_slotSets == null)
        {
            return null;
        }

        if(index < 0 || index >= _slotSets.Length)
        {
            Debug.LogError("Index is out of range: " + index);
            return null;
        }

        BehaviorSlotSet result = _slotSets[index];
        return result;
    }

    public bool IsActive(string setName = DEFAULT_SLOT_NAME)
    {
        BehaviorSlotSet set = GetSlotSet(setName);
        return IsActive(set);
    }

    public bool IsActive(BehaviorSlotSet set)
    {
        if (_pickDisplay == null)
        {
            _pickDisplay = GetComponent<PickDisplay>();
        }

        return set.IsActive(_pickDisplay);
    }

    // Use this for initialization
    void Awake()
    {
        _behaviorSlotClaims = new Dictionary<string, GameObject>();

        // Subscribed here and removed in OnDestroy, so a destroyed building no longer receives the
        // static notifications.
        SVEngineNotifications.EntityMoveIntoNewCell += OnEntityMoveIntoNewCell;
        SVEngineNotifications.PlacementRotated += HandlePlacementRotated;
    }

    void Start()
    {
        Transform[] transforms = SVGameObjectUtil.GetAllComponents<Transform>(gameObject);

        foreach (Transform curTransform in transforms)
        {
            foreach(BehaviorSlotSet set in _slotSets)
            {
                // This is a prefix match: with the set name peepSlot, both peepSlot1 and peepSlot2
                // join the set, and a transform whose name starts with several set names joins
                // each of those sets.
                if(curTransform.name.StartsWith(set.name))
                {
                    set.SlotTransforms.Add(curTransform);
                }
            }
        }
    }

    public void OnDestroy()
    {
        SVEngineNotifications.EntityMoveIntoNewCell -= OnEntityMoveIntoNewCell;
        SVEngineNotifications.PlacementRotated -= HandlePlacementRotated;
    }

    private void HandlePlacementRotated(GameObject movedItem)
    {
        // A rotation is handled as a move; the handler does not read the position passed here.
        OnEntityMoveIntoNewCell(movedItem, movedItem.transform.position);
    }

    private void OnEntityMoveIntoNewCell(GameObject movedItem, Vector3 oldPosition)
    {
        if(movedItem != this.gameObject)
        {
            return;
        }

        // The keys are copied so that the loop does not enumerate the dictionary itself while
        // peeps are despawned.
        List<string> slotNameList = new List<string>(_behaviorSlotClaims.Keys);
        foreach(string slotName in slotNameList)
        {
            //if something was there before, give it a chance to pull their self together.
            GameObject claimedGameObject = _behaviorSlotClaims[slotName];
            Peep claimedPeep = (claimedGameObject != null) ? claimedGameObject.GetComponent<Peep>() : null;
            if(claimedPeep != null)
            {
                claimedPeep.DespawnImmediate();
            }
        }        

        _behaviorSlotClaims.Clear();
    }

    public int GetRandomOpenSlot(string slotSetName = DEFAULT_SLOT_NAME)
    {
        BehaviorSlotSet set = GetSlotSet(slotSetName);
        if(set == null || set.SlotTransforms.Count == 0)
        {
            return -1; //prob should be an exception
        }

        // The int overload of Random.Range excludes its upper bound, so the pick is a valid index.
        // If that slot is taken, a scan from index 0 returns the first free one: with three slots,
        // a random pick of 2 that is claimed and slot 0 free, the result is 0. The method returns
        // -1 when the set is missing, has no slots or is fully claimed.
        int slotNum = UnityEngine.Random.Range(0, set.SlotTransforms.Count);
        if(!IsSlotFree(set.SlotTransforms[slotNum].name))
        {
            slotNum = -1; //default to bad value
            for(int i = 0; i < set.SlotTransforms.Count; i++)
            {
                if(IsSlotFree(set.SlotTransforms[i].name))
                {
                    slotNum = i;
                    break;
                }
            }
        }

        return slotNum;
    }

    /// <summary>
    /// The slot is claimed before the interaction is returned, so the next peep to ask cannot get
    /// the same slot. Returns null when every default slot is taken.
    /// </summary>
    public PeepInteraction GetInteraction(GameObject peep)
    {
        int slotNum = GetRandomOpenSlot(DEFAULT_SLOT_NAME);
        if (slotNum >= 0)
        {
            ClaimSlot(peep, slotNum);
            return new PIUseSlot(gameObject, slotNum, true, true, DEFAULT_SLOT_NAME);
        }
        return null;
    }

    public void ClaimSlot(GameObject objectToMove, int slotNum, string slotSetName = DEFAULT_SLOT_NAME)
    {
        BehaviorSlotSet set = GetSlotSet(slotSetName);

        // slotNum indexes the set's transform list, but the claim is stored under the transform's
        // name, so same-named transforms in different sets share one claim.
        string slotName = set.SlotTransforms[slotNum].name;
        if (IsSlotFree(slotName))
        {
            _behaviorSlotClaims[slotName] = objectToMove;        
        }
        else
        {
            Debug.LogError("Tried to claim a slot when it was not free, slotName=" + slotName+", object="+gameObject+", objectToMove="+objectToMove);
        }
    }

    public void ReleaseSlot(GameObject objectToMove)
    {
        List<string> slotNameList = new List<string>(_behaviorSlotClaims.Keys);
        foreach (string slotName in slotNameList)
        {
            if (_behaviorSlotClaims[slotName] == objectToMove)
            {
                // Entries are set to null rather than removed, and IsSlotFree treats a null entry
                // the same as a missing one.
                _behaviorSlotClaims[slotName] = null;
            }
        }
    }

    public bool IsSlotFree(string slotName)
    {
        GameObject claimedObj = null;
        _behaviorSlotClaims.TryGetValue(slotName, out claimedObj);
        
        // Unity's overloaded equality makes a destroyed claimant compare equal to null, so its
        // slot also reads as free.
        return claimedObj == null;
    }

    public float BehaveAtSlot(GameObject objectToMove, int slotNum, string slotSetName = DEFAULT_SLOT_NAME)
    {
        float retVal = 0.0f;

        BehaviorSlotSet set = GetSlotSet(slotSetName);
        Transform trans = objectToMove.transform;
        // With zero local position and identity rotation under the slot, the object takes the
        // slot's exact pose.
        trans.parent = set.SlotTransforms[slotNum];
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;

        BuildingRotation rotation = BuildingRotation.GetComponentOnGameObjectOrParent(this.gameObject);
        if(rotation != null && rotation.IsFootprintRotated90Degrees)
        {
            //if it's rotated then we need to swap everything from here on out or the peep is facing the wrong way
            Vector3 scale = trans.localScale;
            // Negating the local z scale mirrors the object along its local z axis.
            trans.localScale = new Vector3(scale.x, scale.y, -scale.z);
        }

        PeepAnimationController controller = objectToMove.GetComponent<PeepAnimationController>();
        retVal = controller.PlayAnimation(set.animName);

        // If either min or max is positive, a random duration between them replaces the value
        // PlayAnimation returned. For example, min 2 and max 5 give a value from 2 to 5, and min 0
        // with max 4 gives 0 to 4.
        if (set.minDuration > 0.0f || set.maxDuration > 0.0f)
        {
            retVal = UnityEngine.Random.Range(set.minDuration, set.maxDuration);
        }

        return retVal;
    }
}
