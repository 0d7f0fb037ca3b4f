/*
 * Drives a truck from down the street to a road cell beside a target building, plays a move-in
 * show, and drives it away. Run places the truck at a cell found by walking along the road, starts
 * SendVehicleToHouse in parallel and polls the _vehicleArrived flag it sets, with a 10 second cap.
 * Once arrived, it plays a particle effect, the truck's move-in clip, a bounce on the building and
 * two peeps, all timed to the effect's length, then drives to a cell found walking the other way.
 * Picking up the building for placement stops the interaction through HandlePlacementStarted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InteractionMoveInHouse : Interaction
{
    private const string MOVE_IN_ANIM_NAME = "anim_moveInTruck_moveIn";
    private const string PARTICLE_EFFECT_NAME = "vfx_moveIn_Stuff";

    public delegate void MoveInFinishedHandler(GameObject target);

    private GameObject _targetBuilding;
    /// <summary>
    /// Set only by SendVehicleToHouse; Run polls it and also uses it to decide whether the show and
    /// the drive-away happen.
    /// </summary>
    private bool _vehicleArrived = false;
    private InteractionController _controller;
    private GameObject _me;

    public InteractionMoveInHouse(GameObject targetObject)
    {
        _targetBuilding = targetObject;
    }

    /// <summary>
    /// Subscribed at the start of Run; when the moved object is this interaction's building, it
    /// unsubscribes and stops the controller.
    /// </summary>
    private void HandlePlacementStarted(GameObject movedItem)
    {
        if (_targetBuilding == movedItem)
        {
            SVEngineNotifications.PlacementStarted -= HandlePlacementStarted;
            _controller.Stop(true);
        }
    }

    public override IEnumerator Run(InteractionController controller)
    {
        SVEngineNotifications.PlacementStarted += HandlePlacementStarted;

        _controller = controller;
        _me = controller.gameObject;

        if (_targetBuilding == null)
        {
            yield break;
        }

        SVObstruction targetObject = _targetBuilding.GetComponent<SVObstruction>();
        // Only a street cell within one cell of the building's footprint counts; with none, the
        // interaction ends at once.
        WorldCell? currentCell = FindRoadNearObstruction(targetObject, 1);

        if (currentCell == null)
        {
            SVEngineNotifications.PlacementStarted -= HandlePlacementStarted;
            yield break;
        }

        WorldCell houseCell = currentCell.Value;

        WorldCell startCell = InteractionHelpers.FindTravelCellFromCell(houseCell, true);
        WorldCellManager worldCellManager = WorldCellManager.Instance;
        Vehicle vehicle = _me.GetComponent<Vehicle>();

        _me.transform.position = worldCellManager.GetWorldPosition(startCell);
        SVSoundManager.Instance.PlaySoundEvent("sndFundBusiness", _me, 0f);

        // Drive to the house.
        controller.StartCoroutine(this.SendVehicleToHouse(vehicle, houseCell));
        // If the truck has not arrived within 10 seconds the loop ends anyway, and the show and
        // drive-away are skipped because _vehicleArrived stays false.
        float vehicleDriveTimeout = Time.time + 10.0f;
        _vehicleArrived = false;
        while (!_vehicleArrived && Time.time < vehicleDriveTimeout)
        {
            yield return new WaitForEndOfFrame();
        }

        if (_targetBuilding == null || _me == null)
        {
            yield break;
        }

        Animation truckAnim = SVGameObjectUtil.GetComponentInChildren<Animation>(_me);
		
		if (_vehicleArrived && truckAnim != null && _targetBuilding != null && _me != null)
		{
			//wait for it to actually stop
			while (truckAnim.clip != null && !truckAnim.IsPlaying(truckAnim.clip.name))
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.5f);

			// The building or truck may be destroyed during the waits, so both are checked again
			// before use.
			if (_targetBuilding == null || _me == null)
			{
				yield break;
			}

			// Play a cool particle effect on the house.
			GameObject effect = SVParticleEffectManager.Instance.Play(_targetBuilding.transform, PARTICLE_EFFECT_NAME, _me.transform.position - _targetBuilding.transform.position);
			// The effect is spawned at the truck's offset from the building, turned to face the
			// building, then reduced to its yaw less 90 degrees so it stays upright.
			effect.transform.LookAt(_targetBuilding.transform, effect.transform.up);
			effect.transform.localEulerAngles = new Vector3(0, effect.transform.localEulerAngles.y - 90f, 0);
			ParticleSystem effectSystem = effect.GetComponentInChildren<ParticleSystem>();
			// One second is the fallback when the effect has no particle system; this length times
			// the truck clip, the peeps and the house bounce.
			float effectTime = 1.0f;
			if (effectSystem != null)
			{
				effectTime = effectSystem.duration;
			}

			truckAnim.CrossFade(MOVE_IN_ANIM_NAME);

			float truckAnimEndTime = Time.time + effectTime;
			//wait for the right frame to stop animation and go charge out
			controller.StartCoroutine(this.SpawnRandomPeeps(effectTime));
			this.AnimateHouse(effectTime);

			SVSoundManager.Instance.PlaySoundEvent("sndTruckLeave", _targetBuilding, 0f);
			while (Time.time < truckAnimEndTime)
			{
				yield return new WaitForEndOfFrame();
			}		
		}

		// The drive-away needs an arrived truck with an Animation; Run waits for that drive to
		// finish before unsubscribing.
		if(this != null && _vehicleArrived && truckAnim != null)
		{

            truckAnim.Stop(MOVE_IN_ANIM_NAME);

	        // Drive away.
	        WorldCell? endCell = InteractionHelpers.FindTravelCellFromCell(houseCell, false);
	        yield return controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(worldCellManager.GetWorldPosition(endCell.Value)));
		}

        SVEngineNotifications.PlacementStarted -= HandlePlacementStarted;
    }

    /// <summary>
    /// Runs alongside Run so the arrival wait can time out; the flag is set only after the blocking
    /// move completes.
    /// </summary>
    private IEnumerator SendVehicleToHouse(Vehicle vehicle, WorldCell houseCell)
    {
        yield return _controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(WorldCellManager.Instance.GetWorldPosition(houseCell)));

        this._vehicleArrived = true;
    }

    private IEnumerator SpawnRandomPeeps(float duration)
    {
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < 2; i++)
        {
            if (_targetBuilding == null)
            {
                yield break;
            }

            GameObject peep = PeepManager.Instance.SpawnPeep(PeepManager.Instance.GetRandomPeepData(null), _me);
            if (peep == null)
            {
                continue;
            }

            // Find a good spawn point
            Vector3 spawnPos;
            // The first point of the building's navigation path is the spawn point; without one, a
            // (-25, 0, 0) offset, turned by the building's rotation if it has one, is added to the
            // building's local position.
            List<Vector3> navPath = NavigationPath.GetNavigationPath(_targetBuilding);
            if (navPath != null && navPath.Count > 0)
            {
                spawnPos = navPath[0];
            }
            else
            {
                // Default to this location.
                Vector3 defaultOffset = new Vector3(-25f, 0f, 0f);

                BuildingRotation rotator = BuildingRotation.GetComponentOnGameObjectOrParent(_targetBuilding);
                if (rotator != null)
                {
                    defaultOffset = rotator.TransformPoint(defaultOffset, false);
                }

                spawnPos = _targetBuilding.transform.localPosition + defaultOffset;
            }

            // Peeps are spread along z: i = 0 gives z - 10 and i = 1 gives z + 10.
            spawnPos.z = spawnPos.z - 10f + 20f * i;

            peep.transform.rotation = Quaternion.Euler(0, -45f, 0);
            peep.transform.position = spawnPos;

            PeepInteractionController pic = peep.GetComponent<PeepInteractionController>();

            // Wave.
            pic.EnqueueInteraction(new PIAnimate("wave"));

            pic.EnqueueInteraction(new PIWalkTo(_me, _targetBuilding));

            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Finds a road in range of the target obstruction
    /// </summary>
    WorldCell? FindRoadNearObstruction(SVObstruction obstruction, int inRange)
    {
        // The footprint rect grows by inRange cells on each axis, and the first street cell in the
        // order GetWorldCellsWithinRect yields them is returned.
        Vector2i obstructionFootprintExpandDelta = new Vector2i(inRange, inRange);

        WorldCellManager worldCellManager = WorldCellManager.Instance;
        WorldCellRect surroundRect = WorldCellManager.GetObstructionFootprintRect(obstruction);
        surroundRect = WorldCellManager.ExpandRect(surroundRect, obstructionFootprintExpandDelta);

        foreach (WorldCell cell in worldCellManager.GetWorldCellsWithinRect(surroundRect))
        {
            if (worldCellManager.HasStreetTile(cell, false))
            {
                return cell;
            }
        }

        return null;
    }

    private void AnimateHouse(float duration)
    {
        VertexAnimator vertexAnimator = _targetBuilding.GetComponent<VertexAnimator>();

        VertexAnimationData squishAnimation = VertexAnimationConstants.Instance.MoveInBounceAnimationData;

        // The first 0.85 seconds get no bounce; the rest is covered by back-to-back plays. For
        // example, a 2.0 second effect and a 0.5 second bounce give 1.15 / 0.5 rounded up to 3
        // plays, starting at 0.85, 1.35 and 1.85 seconds.
        duration -= 0.85f;

        int repeats = Mathf.CeilToInt(duration / squishAnimation.LengthSeconds);
        for (int i = 0; i < repeats; i++)
        {
            this._controller.StartCoroutine(this.PlayVertexAnimationAfterDelay(vertexAnimator, squishAnimation, i * squishAnimation.LengthSeconds + 0.85f));
        }
    }

    private IEnumerator PlayVertexAnimationAfterDelay(VertexAnimator vertexAnimator, VertexAnimationData animData, float delay)
    {
        yield return new WaitForSeconds(delay);

        vertexAnimator.PlayAnimation(animData, true);
    }
}
