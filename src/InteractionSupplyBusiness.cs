/*
 * Sends a supply truck to a business, plays a crate-unloading show, and drives it back. Run starts
 * the truck at a road cell reached by walking away from a street cell next to the business, drives
 * to that cell, aims the crate group at the business and plays the supply clip; AnimateBusiness
 * squishes the building at fixed frames of that clip while a crate sound loops. When the clip ends
 * it plays the business's own fund sound, marks success, raises the funding-sequence completion
 * and drives back. OnExit raises completion if success was never marked and removes any franchise
 * pick attached at the start.
 */
using UnityEngine;
using System.Collections;

public class InteractionSupplyBusiness : Interaction
{
    private const string kSupplyAnimName = "anim_supplyTruck_supply";

    private Transform _cratesGroupTransform;
    private Vector3 _shootBoxesDirection;
    private System.Action _onGoodsDeliveredCallback;

    GameObject _me;
    private GameObject _targetBusiness;
    private bool _successfulDelivery = false;

    private SVGuitarPick _pick;

    public InteractionSupplyBusiness(GameObject targetBusiness)
    {
        _targetBusiness = targetBusiness;
    }

    public override IEnumerator Run(InteractionController controller)
    {
        _me = controller.gameObject;
        _cratesGroupTransform = SVGameObjectUtil.GetChildTransformByName(_me.transform, "crates_GRP");

        WorldCellManager worldCellManager = WorldCellManager.Instance;

        // With no street cell within one cell of the business, nothing happens.
        WorldCell? startCell = worldCellManager.FindRoadNearObstruction(_targetBusiness.GetComponent<SVObstruction>(), 1);

        if (startCell == null)
        {
            yield break;
        }

        // First drive to the Business
        WorldCell businessCell = startCell.Value;
        Vector3 businessCellPos = worldCellManager.GetWorldPosition(businessCell);
        WorldCell travelToCell = InteractionHelpers.FindTravelCellFromCell(businessCell, false);
        Vector3 travelToCellPos = worldCellManager.GetWorldPosition(travelToCell);
        Vehicle vehicle = _me.GetComponent<Vehicle>();

        _me.transform.position = travelToCellPos;
        AttachFranchisePick();

        // To the business and stop.
        yield return controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(businessCellPos));

        // Validate the business still exists since it could have been selled or destroyed. 
        if (_targetBusiness == null)
        {
            yield return controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(travelToCellPos));
            yield break;
        }

        // Throw the crates!!!!
        _shootBoxesDirection = (_targetBusiness.transform.position - _me.transform.position).normalized;
        // The crate group is made to face the business and stay level, then is turned a further
        // -90 degrees about its Y axis.
        _cratesGroupTransform.forward = _shootBoxesDirection;
        _cratesGroupTransform.up = Vector3.up;
        _cratesGroupTransform.right = Vector3.Cross(Vector3.up, _shootBoxesDirection);
        _cratesGroupTransform.Rotate(new Vector3(0, -90f, 0));

        float truckAnimLength = InteractionHelpers.PlayAnimation(_me, kSupplyAnimName);
        // If the clip is missing, PlayAnimation returns 0 and the wait below ends at once.
        float truckAnimEndTime = Time.time + truckAnimLength;

        controller.StartCoroutine(AnimateBusiness());

        //wooo crates thump thump thump!
        SVSoundManager.Instance.PlayLoopDelaySoundEvent(new string[]{ "sndFundCrates" }, true, false, -1, 0.6f, false, 0f, 0f, false, 0, false, 0f, true, 2, 0.35f, false, false, 0f, 0f, _targetBusiness);

        while (Time.time < truckAnimEndTime)
        {
            yield return null;
        }

        SVSoundManager.Instance.PlaySoundEvent("sndTruckLeave", _targetBusiness, 0f);

        if (_onGoodsDeliveredCallback != null)
        {
            _onGoodsDeliveredCallback();
        }

        // Validate the business still exists since it could have been selled or destroyed. 
        if (_targetBusiness == null)
        {
            yield return controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(travelToCellPos));
            yield break;
        }

        // Only play the business sound since we know the business still exists. 

        ProtoBusiness protoBiz = _targetBusiness.GetComponent<SVDataScript>().Data as ProtoBusiness;

        if (protoBiz != null && !string.IsNullOrEmpty(protoBiz.fundSoundName))
        {
            SVSoundManager.Instance.PlaySoundEvent(protoBiz.fundSoundName, _targetBusiness, 0);
        }

        // Marking success before raising the event stops OnExit from raising it a second time.
        this._successfulDelivery = true;

        // Raise event for crates arriving.
        this.RaiseDeliveryComplete();

        // Drive away.
        yield return controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(travelToCellPos));
    }

    protected override void OnExit()
    {
        _onGoodsDeliveredCallback = null;

        if (_pick != null)
        {
            GameObject.Destroy(_pick.gameObject);
            _pick = null;
        }

        // Completion is raised here on paths that never reached the success point, such as a
        // missing road or a business that vanished mid-drive.
        if (!this._successfulDelivery)
        {
            this.RaiseDeliveryComplete();
        }
    }

    private void RaiseDeliveryComplete()
    {
        // A destroyed business raises nothing.
        if (_targetBusiness != null)
        {
            FundableBuilding building = _targetBusiness.GetComponent<FundableBuilding>();
            if (building != null)
            {
                FundableBuilding.RaiseOnCompleteFundingSequence(building);
            }
        }
    }

    private IEnumerator AnimateBusiness()
    {

        AnimationClip clip = SVGameObjectUtil.GetComponentInChildren<Animation>(_me).GetClip(kSupplyAnimName);

        float frameRate = clip.frameRate;
        // Squishes are tied to frames 18, 29 and 38 of the supply clip, as absolute times from
        // now; at 30 frames per second they fall at 0.6, about 0.97 and about 1.27 seconds.
        float[] timesToPlayBuildingAnimation = new float[]{Time.time + 18.0f / frameRate, Time.time + 29.0f / frameRate, Time.time + 38.0f / frameRate};

        VertexAnimator businessVertexAnimator = _targetBusiness.GetComponent<VertexAnimator>();
        MeshMergeableBuilding businessMeshMergeCull = _targetBusiness.GetComponent<MeshMergeableBuilding>();

        float businessAnimationLength = 0;

        // Mesh merging on the business is switched off for the squishes and back on after the last
        // one's length; if the business is destroyed meanwhile, the coroutine ends before
        // re-enabling.
        businessMeshMergeCull.DisableMeshMergeObjects();

        int numTimesPlayed = 0;
        while (numTimesPlayed < timesToPlayBuildingAnimation.Length)
        {
            // Each wait runs from now to the planned time, so earlier plays do not push later ones
            // back.
            float waitTime = timesToPlayBuildingAnimation[numTimesPlayed] - Time.time;

            yield return new WaitForSeconds(waitTime);

            if (_targetBusiness == null)
            {
                yield break;
            }

            VertexAnimationData squishAnimation = VertexAnimationConstants.Instance.SquishAnimationData;
            bool success = businessVertexAnimator.PlayAnimation(squishAnimation, true);
            // Only the last play's length is kept; a failed play sets it to 0, making the
            // re-enable delay 0.
            businessAnimationLength = success ? squishAnimation.LengthSeconds : 0;
            squishAnimation = null;
            numTimesPlayed++;
        }

        businessMeshMergeCull.ReenableMeshMergeObjectsDelayed(businessAnimationLength);
    }

    void AttachFranchisePick()
    {
        FranchiseMember franchiseMember = _targetBusiness.GetComponent<FranchiseMember>();
        FranchiseFundableBuilding fundableFranchiseBuilding = _targetBusiness.GetComponent<FranchiseFundableBuilding>();

        // A pick is attached only when the business is franchise-fundable, can be franchise-funded
        // now and names a franchise owner id; it is set up with that owner's profile and destroyed
        // in OnExit.
        if (fundableFranchiseBuilding != null && franchiseMember != null && fundableFranchiseBuilding.CanFranchiseFund() && !string.IsNullOrEmpty(franchiseMember.FranchiseOwnerPid))
        {
            SVGuitarPickManager pickManager = SVGuitarPickManager.Instance;
            _pick = pickManager.SpawnCustomPick(_me.transform, 58, null, GuitarPicks.Instance.friendProfile);

            if (_pick != null)
            {
                GuitarPickFriendProfile profile = _pick.GetComponent<GuitarPickFriendProfile>();
                profile.Setup(franchiseMember.FranchiseOwnerPid);
            }
        }
    }
}
