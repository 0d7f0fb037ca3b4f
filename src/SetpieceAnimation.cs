/*
 * Plays a data-driven set of effects around an actor object: an optional sound, a vehicle that
 * drives to a cell near the actor, peeps that walk in, animate and leave, spawned props and a VFX
 * object, and an animation on the actor's model. StartSetpieceAnimation launches every part and
 * then reports completion through SetpieceAnimationCompleteCallback according to the data's end
 * condition: after a timed wait, at once, when the vehicle arrives, or when the peep interactions
 * end. Each peep is tracked in _peepsIntroing while it walks in and in _peepsAnimating once its
 * intro ends, and these two dictionaries drive both the completion checks and the cleanup.
 * StopSetpieceAnimation runs when called directly or when the actor is stored; it sends the peeps
 * away, destroys props and VFX, returns the actor to idle and stops the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.UnityUtil;
using UnityEngine;
using Wellezo.Core.CustomCoroutines;

public class SetpieceAnimation
{
	/// <summary>
	/// Locator name meaning the actor's own transform, or the locator parent when there is no
	/// actor, rather than a named child. The comparisons below use a literal with the same text.
	/// </summary>
	private const string ROOT = "ROOT";

	/// <summary>
	/// Distance argument passed to FindTravelCellFromCell when the vehicle's start cell has to be
	/// searched for.
	/// </summary>
	private const int VEHICLE_TRAVEL_DISTANCE = 5;

	/// <summary>
	/// Time given to every PIFadeIn this class queues; the fade-outs use a literal with the same
	/// value.
	/// </summary>
	private const float PEEP_FADE_IN_TIME = 0.25f;

	/// <summary>
	/// Signature of the completion callback, which takes no arguments.
	/// </summary>
	public delegate void SetpieceAnimationCompleteDelegate();

	/// <summary>
	/// Optional overrides for the vehicle. A null cell falls back to a searched cell, and the
	/// callback runs when the vehicle's whole interaction finishes.
	/// </summary>
	public class VehicleAnimationParams
	{
		public WorldCell? startCell;
		public WorldCell? endCell;
		public Action vehicleAnimationCompletedCallback;

		public VehicleAnimationParams(WorldCell? startCell, WorldCell? endCell, Action completeCallback)
		{
			this.startCell = startCell;
			this.endCell = endCell;
			vehicleAnimationCompletedCallback = completeCallback;
		}
	}

	/// <summary>
	/// Vehicle script: drive to the destination, report arrival, idle, then drive to the ending
	/// cell.
	/// </summary>
	private class VehicleArrivedInteraction : Interaction
	{
		private WorldCell _destCell;
		private WorldCell _endingCell;
		private Vehicle _vehicle;
		private SetpieceAnimation _anim;
		private float _idleTime;

		public VehicleArrivedInteraction(SetpieceAnimation anim, WorldCell destCell, WorldCell endingCell, Vehicle vehicle, float idleTime)
		{
			_anim = anim;
			_destCell = destCell;
			_endingCell = endingCell;
			_vehicle = vehicle;
			_idleTime = idleTime;
		}

		public override IEnumerator Run(InteractionController controller)
		{
			// The start position is stored so the code can tell afterwards whether the first move
			// went anywhere.
			Vector3 startPosition = _vehicle.transform.position;
			bool existPath = true;
			WorldCellManager worldCellManager = WorldCellManager.Instance;
			_vehicle.SetVisible(true);
			_vehicle.VehicleSteering.RecklessDriver = false;
			yield return _vehicle.StartCoroutine(_vehicle.Navigation.MoveToPositionBlocking(worldCellManager.GetWorldPosition(_destCell), null));
			// If the vehicle has not moved, no path to the destination is assumed. It drives to
			// the city entrance instead and is hidden there.
			if (_vehicle.transform.position == startPosition)
			{
				existPath = false;
				yield return _vehicle.StartCoroutine(_vehicle.Navigation.MoveToPositionBlocking(worldCellManager.GetWorldPosition(JobBoardController.Instance.GetCityEntranceCell()), null));
				_vehicle.SetVisible(false);
			}
			// VEHICLE_ARRIVED completion fires here, after the arrival or the fallback drive and
			// before the idle wait.
			if (_anim._data.endCondition == SetpieceAnimationEndCondition.VEHICLE_ARRIVED && _anim.SetpieceAnimationCompleteCallback != null)
			{
				_anim.SetpieceAnimationCompleteCallback();
			}
			// Adds up frame times until _idleTime seconds have passed. With zero or a negative
			// value there is no wait at all.
			for (float timeWaited = 0f; timeWaited < _idleTime; timeWaited += Time.deltaTime)
			{
				yield return null;
			}
			// The vehicle leaves only after a real arrival. In the fallback case it stays hidden
			// at the entrance.
			if (existPath)
			{
				yield return _vehicle.StartCoroutine(_vehicle.Navigation.MoveToPositionBlocking(worldCellManager.GetWorldPosition(_endingCell), null));
			}
		}
	}

	private ProtoSetpieceAnimation _data;
	/// <summary>
	/// May be null. Vehicles, BUILDING targets and actor animations then log errors, and props and
	/// VFX are parented to _locatorsParent instead.
	/// </summary>
	private GameObject _actor;
	private SVObstruction _obstruction;
	private GameObject _vfx;
	private List<GameObject> _props = new List<GameObject>();
	/// <summary>
	/// Root searched for named locators, and the parent used when there is no actor.
	/// </summary>
	private Transform _locatorsParent;
	private BuildingRotation _rotation;
	private bool _ignoreRotation;
	/// <summary>
	/// When true, the peep count limit is ignored for both spawned and street-sourced peeps.
	/// </summary>
	private bool _ignorePeepLimit;
	/// <summary>
	/// Handle for the DURATION timer, kept so StopSetpieceAnimation can cancel it.
	/// </summary>
	private CoroutineEnumerator _durationCoroutine;
	/// <summary>
	/// Peeps still walking in or fading in, with the data that placed them. An entry moves to
	/// _peepsAnimating when its intro no-op completes.
	/// </summary>
	private Dictionary<Peep, IProtoPeepIntroOutro> _peepsIntroing = new Dictionary<Peep, IProtoPeepIntroOutro>();
	private Dictionary<Peep, IProtoPeepIntroOutro> _peepsAnimating = new Dictionary<Peep, IProtoPeepIntroOutro>();
	private bool _isPlaying;

	/// <summary>
	/// Can be invoked synchronously inside StartSetpieceAnimation, for example with PLAY_THROUGH or
	/// when no vehicle cell is found, so it must be assigned before starting.
	/// </summary>
	public SetpieceAnimationCompleteDelegate SetpieceAnimationCompleteCallback;

	public List<GameObject> Props
	{
		get
		{
			return _props;
		}
	}

	public bool IsPlaying
	{
		get
		{
			return _isPlaying;
		}
	}

	/// <summary>
	/// Truncates the float duration, so 2.9 seconds reports as 2.
	/// </summary>
	public int Duration
	{
		get
		{
			return (int)_data.duration;
		}
	}

	/// <summary>
	/// Its cells are read only by StartVehicleAnimations, so it must be set before starting. Its
	/// callback is read when the vehicle interaction completes.
	/// </summary>
	public VehicleAnimationParams VehicleAnimParams { get; set; }

	public SetpieceAnimation(GameObject actor, Transform transformWithLocators, ProtoSetpieceAnimation setpieceAnimationData, bool ignoreRotation = false, bool ignorePeepLimit = true)
	{
		_data = setpieceAnimationData;
		_locatorsParent = transformWithLocators;
		_actor = actor;
		if (_actor != null)
		{
			_obstruction = _actor.GetComponentInChildren<SVObstruction>();
			_rotation = _actor.GetComponent<BuildingRotation>();
		}
		_ignoreRotation = ignoreRotation;
		_ignorePeepLimit = ignorePeepLimit;
		// The subscription is removed only in OnActorStored, when this actor is stored.
		EntityPlacementController.PlacementStorageStarted += OnActorStored;
	}

	private void OnActorStored(GameObject go)
	{
		// The event fires for every stored object, so only this instance's actor stops it.
		if (go == _actor)
		{
			StopSetpieceAnimation();
			EntityPlacementController.PlacementStorageStarted -= OnActorStored;
		}
	}

	/// <summary>
	/// Launches every part, then applies the end condition. Peeps are started before the
	/// PEEP_INTERACTIONS_ENDED check so that check can see whether any peep was actually created.
	/// </summary>
	public void StartSetpieceAnimation()
	{
		if (_actor != null && _data.willTriggerSpawnAndAttractPeeps)
		{
			SpawnAndAttractPeeps component = _actor.GetComponent<SpawnAndAttractPeeps>();
			if (component != null)
			{
				BehaviorManager.RunBehavior(component, _actor);
			}
			else
			{
				Debug.LogError("Data requires that SpawnAndAttractPeeps component be present on " + _actor.name);
			}
		}
		if (!string.IsNullOrEmpty(_data.soundName))
		{
			SVSoundManager.Instance.PlaySoundEvent(_data.soundName, _actor, _data.fadeInSeconds);
		}
		// This can already invoke the completion callback if the vehicle has no destination cell.
		StartVehicleAnimations();
		StartPeepsAnimations();
		StartPropsAnimations();
		SpawnVFX();
		PlayInProgressAnimation();
		_isPlaying = true;
		if (_data.endCondition == SetpieceAnimationEndCondition.DURATION)
		{
			_durationCoroutine = Locator<ICoroutinesLocator>.Instance.Coroutines.Begin(DurationCoroutine());
		}
		else if (_data.endCondition == SetpieceAnimationEndCondition.PLAY_THROUGH)
		{
			if (SetpieceAnimationCompleteCallback != null)
			{
				SetpieceAnimationCompleteCallback();
			}
		}
		else if (_data.endCondition == SetpieceAnimationEndCondition.PEEP_INTERACTIONS_ENDED && _peepsIntroing.Count + _peepsAnimating.Count <= 0 && SetpieceAnimationCompleteCallback != null)
		{
			SetpieceAnimationCompleteCallback();
		}
	}

	public bool CanPlayThrough()
	{
		return _data.endCondition == SetpieceAnimationEndCondition.PLAY_THROUGH;
	}

	/// <summary>
	/// Waits until every intro has finished, then waits the configured seconds. If the intros take
	/// 3 s and duration is 10, the callback fires about 13 s after start.
	/// </summary>
	private IEnumerator DurationCoroutine()
	{
		while (_peepsIntroing.Count != 0)
		{
			yield return null;
		}
		yield return new WaitForSeconds(_data.duration);
		if (SetpieceAnimationCompleteCallback != null)
		{
			SetpieceAnimationCompleteCallback();
		}
	}

	public void StopSetpieceAnimation()
	{
		// Peeps are dispatched before props and VFX are destroyed. The actor returns to its idle
		// animation, and the sound fades out only when one was started.
		StopPeepsAnimations();
		DestroyProps();
		DestroyVFX();
		PlayIdleAnimation();
		if (!string.IsNullOrEmpty(_data.soundName))
		{
			SVSoundManager.Instance.StopAllSoundsFromWorldSource(_actor, _data.fadeOutSeconds);
		}
		if (_durationCoroutine != null)
		{
			Locator<ICoroutinesLocator>.Instance.Coroutines.Stop(_durationCoroutine);
		}
		_isPlaying = false;
	}

	/// <summary>
	/// Poses the model on the last frame of the idle animation without leaving it playing. It plays
	/// the clip, jumps to normalizedTime 1, samples once, then disables the clip. If the actor has
	/// no ModelReference, nothing happens.
	/// </summary>
	public void ResetSetpieceAnimation()
	{
		if (_data == null || string.IsNullOrEmpty(_data.idleAnimation))
		{
			return;
		}
		if (_actor == null)
		{
			Debug.LogError("idleAnimation is not supported with SetpieceAnimation without an actor");
			return;
		}
		ModelReference component = _actor.GetComponent<ModelReference>();
		if (component != null)
		{
			Animation component2 = component.ModelInstance.GetComponent<Animation>();
			if (component2 != null)
			{
				if (component2[_data.idleAnimation] == null)
				{
					string text = component2.name;
					if (component2.transform.parent != null)
					{
						text = component2.transform.parent.name;
					}
					Debug.LogError(string.Format("IdleAnimation named {0} does not exist on object {1}", _data.idleAnimation, text));
					return;
				}
				component2.Play(_data.idleAnimation);
				component2[_data.idleAnimation].normalizedTime = 1f;
				component2[_data.idleAnimation].enabled = true;
				component2.Sample();
				component2[_data.idleAnimation].enabled = false;
			}
			else
			{
				Debug.LogError("idleAnimation is defined for this SetpieceAnimation, but no Animation component found on " + _actor.name);
			}
		}
	}

	/// <summary>
	/// Resolves a destination cell in this order: the named locator, or ROOT, at its iso position;
	/// then a road cell within 1 of the obstruction. It then spawns the vehicle at a start cell and
	/// runs VehicleArrivedInteraction on it.
	/// </summary>
	private void StartVehicleAnimations()
	{
		ProtoSetpieceVehicleAnimation vehicleAnimation = _data.vehicleAnimation;
		if (vehicleAnimation == null)
		{
			return;
		}
		if (_actor == null)
		{
			Debug.LogError("SpawnVehicle not supported for SetpieceAnimation without an actor");
		}
		else if (_obstruction == null)
		{
			Debug.LogError("SpawnVehicle not supported for SetpieceAnimation without an actor with an SVObstruction! actorName=" + _actor.name);
		}
		else
		{
			WorldCellManager instance = WorldCellManager.Instance;
			Transform transform = null;
			if (vehicleAnimation.vehicleDestinationName != null)
			{
				if (vehicleAnimation.vehicleDestinationName.Equals("ROOT"))
				{
					transform = ((_actor != null) ? _actor.transform : _locatorsParent);
				}
				else
				{
					transform = FindLocatorWithName(vehicleAnimation.vehicleDestinationName);
				}
			}
			WorldCell? worldCell = null;
			if (transform != null)
			{
				// A locator can fall on a position with no cell, so the road search below is the
				// fallback.
				worldCell = instance.GetWorldCellAtIsoCoordinates(transform.position);
			}
			if (!worldCell.HasValue)
			{
				worldCell = instance.FindRoadNearObstruction(_obstruction, 1);
			}
			if (worldCell.HasValue)
			{
				WorldCell value = worldCell.Value;
				// Explicit cells in VehicleAnimParams win. Otherwise the start cell is searched at
				// distance VEHICLE_TRAVEL_DISTANCE.
				WorldCell worldCell2 = ((VehicleAnimParams != null) ? VehicleAnimParams.startCell : null) ?? InteractionHelpers.FindTravelCellFromCell(value, false, VEHICLE_TRAVEL_DISTANCE);
				// The end cell uses FindTravelCellFromCell's default distance, with the other flag
				// value.
				WorldCell worldCell3 = ((VehicleAnimParams != null) ? VehicleAnimParams.endCell : null) ?? InteractionHelpers.FindTravelCellFromCell(value, true);
				ProtoVehicle dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<ProtoVehicle>(vehicleAnimation.vehicleId);
				if (dataByTypeAndId == null)
				{
					Debug.LogError("Failed to find vehicle data for ID " + vehicleAnimation.vehicleId);
					return;
				}
				// The vehicle appears at the start cell and drives from there to the destination
				// in VehicleArrivedInteraction.
				Vehicle vehicle = TrafficManager.Instance.SpawnVehicle(dataByTypeAndId, instance.GetWorldPosition(worldCell2));
				if (vehicle == null)
				{
					Debug.LogError("Invalid ProtoVehicle to spawn");
				}
				else
				{
					Interaction interaction = new VehicleArrivedInteraction(this, value, worldCell3, vehicle, vehicleAnimation.vehicleIdleDuration);
					vehicle.RunInteraction(interaction, vehicleAnimationComplete);
				}
			}
			else if (_data.endCondition == SetpieceAnimationEndCondition.VEHICLE_ARRIVED && SetpieceAnimationCompleteCallback != null)
			{
				SetpieceAnimationCompleteCallback();
			}
		}
	}

	/// <summary>
	/// Completion handler for the vehicle's interaction. It forwards only to the caller's optional
	/// callback.
	/// </summary>
	private void vehicleAnimationComplete(Interaction interaction, GameObject obj)
	{
		if (VehicleAnimParams != null && VehicleAnimParams.vehicleAnimationCompletedCallback != null)
		{
			VehicleAnimParams.vehicleAnimationCompletedCallback();
		}
	}

	/// <summary>
	/// Looks up a child of _locatorsParent by name through UIHelper.FindInChildren; returns null
	/// when there is no such child.
	/// </summary>
	private Transform FindLocatorWithName(string locatorName)
	{
		Transform transform = UIHelper.FindInChildren(_locatorsParent, locatorName);
		if (transform == null)
		{
			return null;
		}
		return transform;
	}

	/// <summary>
	/// Returns null when the limit is enforced and the current count has reached it, so a limit of
	/// 10 with 10 peeps blocks a spawn.
	/// </summary>
	private GameObject CreatePeep(string peepArch, string peepPrefab)
	{
		if (!_ignorePeepLimit && PeepManager.Instance.CurrentPeepCount >= PeepManager.Instance.CurrentPeepLimit)
		{
			return null;
		}
		GameObject gameObject = PeepManager.Instance.SpawnPeep(peepArch, peepPrefab);
		return gameObject;
	}

	/// <summary>
	/// Takes the first peep whose CanInterrupt is false from up to 5 peeps within radius 100 of the
	/// locator. If there is none, it spawns one nearby, honouring the limit unless it is ignored.
	/// It returns null unless the spawn yields exactly one peep.
	/// </summary>
	private GameObject GetPeepFromStreet(Transform location, string peepArch, string peepPrefab)
	{
		GameObject result = null;
		List<Peep> list = new List<Peep>();
		PeepManager.GetPeepsWithinRadius(location.position, 100f, ref list, 5, peepArch, peepPrefab);
		using (List<Peep>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Peep current = enumerator.Current;
				if (!current.CanInterrupt)
				{
					result = current.gameObject;
					break;
				}
			}
		}
		if (result == null)
		{
			list = PeepManager.Instance.SpawnPeepsNearby(location.gameObject, 1, peepArch, peepPrefab, !_ignorePeepLimit);
			if (list.Count == 1)
			{
				result = list[0].gameObject;
			}
		}
		return result;
	}

	/// <summary>
	/// Stationary peeps are parented to the locator at its origin and move with it. Wandering peeps
	/// stay under the peep container at the locator's world position. Scale and local rotation are
	/// reset in both cases.
	/// </summary>
	private void PositionPeep(Transform location, GameObject peep, bool isWandering)
	{
		Transform transform = peep.transform;
		if (!isWandering)
		{
			transform.parent = location;
			transform.localPosition = Vector3.zero;
		}
		else
		{
			transform.parent = PeepManager.Instance.PeepContainer.transform;
			transform.position = location.position;
		}
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Gets a peep, marks it unavailable and records it as introing. It queues the walk-in or
	/// placement and the fade-in, then a no-op that moves the peep to _peepsAnimating. Callers
	/// queue their steps after that no-op. Returns null when the locator or the peep is missing.
	/// </summary>
	private GameObject PlayPeepIntro(IProtoPeepIntroOutro data, bool isWandering)
	{
		Transform peepStartLocator = FindLocatorWithName(data.startLocator);
		if (peepStartLocator == null)
		{
			return null;
		}
		GameObject peepGameObject = null;
		peepGameObject = ((!data.fromStreet) ? CreatePeep(data.peepArchetype, data.peepPrefabName) : GetPeepFromStreet(peepStartLocator, data.peepArchetype, data.peepPrefabName));
		if (peepGameObject == null)
		{
			return null;
		}
		Peep peep = peepGameObject.GetComponent<Peep>();
		peep.Available = false;
		_peepsIntroing.Add(peep, data);
		PeepInteractionController peepInteractionController = peepGameObject.GetComponent<PeepInteractionController>();
		if (data.fromStreet)
		{
			// Street peeps first walk to the locator and are snapped into place only when the walk
			// completes.
			peepInteractionController.RunInteraction(new PIWalkTo(null, peepStartLocator.gameObject, null, data.fadesIn), delegate
			{
				PositionPeep(peepStartLocator, peepGameObject, isWandering);
			}, true);
			if (data.fadesIn)
			{
				peepInteractionController.EnqueueInteraction(new PIFadeIn(PEEP_FADE_IN_TIME, true));
			}
		}
		else
		{
			PositionPeep(peepStartLocator, peepGameObject, isWandering);
			if (data.fadesIn)
			{
				peepInteractionController.EnqueueInteraction(new PIFadeIn(PEEP_FADE_IN_TIME, true));
			}
		}
		peepInteractionController.EnqueueInteraction(new PINoOp(), delegate
		{
			_peepsIntroing.Remove(peep);
			_peepsAnimating.Add(peep, data);
		});
		return peepGameObject;
	}

	/// <summary>
	/// Queues the exit after whatever is already queued. Street peeps that fade out vanish,
	/// reappear at the actor's navigation start, fade in, walk off and are then made available.
	/// Street peeps without a fade just walk off. The rest fade out or are destroyed.
	/// </summary>
	private void PlayPeepOutro(IProtoPeepIntroOutro data, GameObject peepGameObject)
	{
		Peep peep = peepGameObject.GetComponent<Peep>();
		PeepInteractionController pic = peepGameObject.GetComponent<PeepInteractionController>();
		peepGameObject.transform.parent = PeepManager.Instance.PeepContainer.transform;
		if (data.toStreet)
		{
			if (data.fadesOut)
			{
				pic.EnqueueInteraction(new PIFadeOut(0.25f, false), delegate
				{
					Vector3 startPosition = NavigationPath.GetStartPosition(_actor);
					peepGameObject.transform.position = startPosition;
				});
				pic.EnqueueInteraction(new PIFadeIn(PEEP_FADE_IN_TIME, true));
				pic.EnqueueInteraction(new PIWalkTo(_actor, null, null, true), delegate
				{
					peep.Available = true;
				});
			}
			else
			{
				pic.EnqueueInteraction(new PIWalkTo(null, null, null, true), delegate
				{
					peep.Available = true;
				});
			}
		}
		else if (data.fadesOut)
		{
			pic.EnqueueInteraction(new PIFadeOut(0.25f, true));
		}
		else
		{
			pic.EnqueueInteraction(new PINoOp(), delegate
			{
				UnityEngine.Object.Destroy(peep.gameObject);
			});
		}
	}

	/// <summary>
	/// For each sequence: intro at its start locator, mapping 0, then for each spawn locator a walk
	/// there and that index's animation. With locators [A,B], mappings ["wave","sit"] and durations
	/// [2,0], "wave" plays at the intro and again at A. "sit" is skipped at B because its duration
	/// is 0.
	/// </summary>
	private void StartWanderingPeepsAnimation()
	{
		ProtoSetpiecePeepSeqAnimation[] peepSeqAnimations = _data.peepSeqAnimations;
		if (peepSeqAnimations == null)
		{
			return;
		}
		for (int i = 0; i < peepSeqAnimations.Length; i++)
		{
			ProtoSetpiecePeepSeqAnimation protoSetpiecePeepSeqAnimation = peepSeqAnimations[i];
			if (protoSetpiecePeepSeqAnimation.peepSpawnLocatorNames == null || protoSetpiecePeepSeqAnimation.peepSpawnLocatorNames.Length == 0)
			{
				Debug.LogError("No locators for peep setpiece animation sequence: " + protoSetpiecePeepSeqAnimation.id);
				continue;
			}
			GameObject gameObject = PlayPeepIntro(protoSetpiecePeepSeqAnimation, true);
			if (gameObject == null)
			{
				continue;
			}
			PeepInteractionController component = gameObject.GetComponent<PeepInteractionController>();
			Peep component2 = gameObject.GetComponent<Peep>();
			if (protoSetpiecePeepSeqAnimation.peepAnimationMappingNames == null || protoSetpiecePeepSeqAnimation.peepAnimationMappingNames.Length == 0)
			{
				Debug.LogError("No animations for peep setpiece animation sequence: " + _data.id);
				PlayPeepOutro(protoSetpiecePeepSeqAnimation, gameObject);
				continue;
			}
			// Unlike the per-locator step, this first animation does not check the durations array
			// length or its sign.
			if (!string.IsNullOrEmpty(protoSetpiecePeepSeqAnimation.peepAnimationMappingNames[0]) && component2.GetComponent<PeepAnimationController>().ContainsMapping(protoSetpiecePeepSeqAnimation.peepAnimationMappingNames[0]))
			{
				component.EnqueueInteraction(new PIAnimate(protoSetpiecePeepSeqAnimation.peepAnimationMappingNames[0], protoSetpiecePeepSeqAnimation.peepAnimationDurations[0]));
			}
			for (int j = 0; j < protoSetpiecePeepSeqAnimation.peepSpawnLocatorNames.Length; j++)
			{
				Transform transform = FindLocatorWithName(protoSetpiecePeepSeqAnimation.peepSpawnLocatorNames[j]);
				// A missing locator skips only that step, not the whole sequence.
				if (!(transform == null))
				{
					component.EnqueueInteraction(new PIWalkTo(null, transform.gameObject, protoSetpiecePeepSeqAnimation.peepTransitionAnimation, false));
					if (j < protoSetpiecePeepSeqAnimation.peepAnimationMappingNames.Length && !string.IsNullOrEmpty(protoSetpiecePeepSeqAnimation.peepAnimationMappingNames[j]) && component2.GetComponent<PeepAnimationController>().ContainsMapping(protoSetpiecePeepSeqAnimation.peepAnimationMappingNames[j]) && j < protoSetpiecePeepSeqAnimation.peepAnimationDurations.Length && protoSetpiecePeepSeqAnimation.peepAnimationDurations[j] > 0f)
					{
						component.EnqueueInteraction(new PIAnimate(protoSetpiecePeepSeqAnimation.peepAnimationMappingNames[j], protoSetpiecePeepSeqAnimation.peepAnimationDurations[j]));
					}
				}
			}
			// Runs after the last step, so this peep counts as finished before its outro plays.
			component.EnqueueInteraction(new PINoOp(), delegate(Interaction interaction, GameObject peepObject)
			{
				_peepsAnimating.Remove(component2);
				OnPeepAnimationComplete(interaction, peepObject);
			});
			PlayPeepOutro(protoSetpiecePeepSeqAnimation, gameObject);
		}
	}

	/// <summary>
	/// Each entry gets one peep, which may walk to the building. Peeps with an animation wait until
	/// every peep in peepsTogether has finished its intro, so their animations start together.
	/// </summary>
	private void StartStationaryPeepsAnimation()
	{
		ProtoSetpiecePeepAnimation[] peepAnimations = _data.peepAnimations;
		if (peepAnimations == null)
		{
			return;
		}
		// Shared by all the wait conditions created in this call. A condition reads the set when
		// it is evaluated, so it also covers peeps added by later entries.
		HashSet<Peep> peepsTogether = new HashSet<Peep>();
		for (int i = 0; i < peepAnimations.Length; i++)
		{
			ProtoSetpiecePeepAnimation protoSetpiecePeepAnimation = peepAnimations[i];
			GameObject gameObject = PlayPeepIntro(protoSetpiecePeepAnimation, false);
			if (gameObject == null)
			{
				continue;
			}
			PeepInteractionController component = gameObject.GetComponent<PeepInteractionController>();
			Peep peep = gameObject.GetComponent<Peep>();
			peepsTogether.Add(peep);
			switch (protoSetpiecePeepAnimation.peepTarget)
			{
			case SetpiecePeepAnimationPeepTarget.BUILDING:
				if (_actor == null)
				{
					Debug.LogError("BUILDING peepTarget type is not supported for SetPieceAnimation with no actor");
				}
				else
				{
					component.EnqueueInteraction(new PIWalkTo(null, _actor, null, true));
				}
				break;
			case SetpiecePeepAnimationPeepTarget.STATIONARY:
				break;
			}
			bool hasAnimation = !string.IsNullOrEmpty(protoSetpiecePeepAnimation.peepAnimationMappingName) && peep.GetComponent<PeepAnimationController>().ContainsMapping(protoSetpiecePeepAnimation.peepAnimationMappingName);
			if (hasAnimation)
			{
				PIWait.EndConditionDelegate endCondition = delegate
				{
					foreach (Peep item in peepsTogether)
					{
						if (!_peepsAnimating.ContainsKey(item))
						{
							return false;
						}
					}
					return true;
				};
				component.EnqueueInteraction(new PIWait(endCondition, protoSetpiecePeepAnimation.waitAnimationName));
				component.EnqueueInteraction(new PIAnimate(protoSetpiecePeepAnimation.peepAnimationMappingName, protoSetpiecePeepAnimation.peepAnimationDuration));
			}
			component.EnqueueInteraction(new PINoOp(), delegate(Interaction interaction, GameObject peepObject)
			{
				_peepsAnimating.Remove(peep);
				OnPeepAnimationComplete(interaction, peepObject);
			});
			PlayPeepOutro(protoSetpiecePeepAnimation, gameObject);
			// Per-peep VFX needs both a prefab name and an attach point. It is skipped silently if
			// the asset or the named child is missing.
			if (string.IsNullOrEmpty(protoSetpiecePeepAnimation.peepVfx) || string.IsNullOrEmpty(protoSetpiecePeepAnimation.peepVfxAttachPoint))
			{
				continue;
			}
			GameObject exists = SVAssetManager.Load<GameObject>(protoSetpiecePeepAnimation.peepVfx);
			if (exists != null)
			{
				string path = protoSetpiecePeepAnimation.peepVfxAttachPoint;
				Transform transform = UIHelper.FindInChildren(gameObject.transform, path);
				if (transform != null)
				{
					GameObject gameObject2 = UnityEngine.Object.Instantiate(exists);
					Transform transform2 = gameObject2.transform;
					transform2.parent = transform;
					transform2.localPosition = Vector3.zero;
					transform2.localRotation = Quaternion.identity;
				}
			}
		}
	}

	private void StartPeepsAnimations()
	{
		// Wandering peeps are created before stationary ones.
		StartWanderingPeepsAnimation();
		StartStationaryPeepsAnimation();
	}

	/// <summary>
	/// Runs as each peep's final no-op completes, after that peep has been removed from
	/// _peepsAnimating. It reparents the peep and reports PEEP_INTERACTIONS_ENDED once no peep is
	/// left animating; peeps still introing are not checked here.
	/// </summary>
	private void OnPeepAnimationComplete(Interaction interaction, GameObject gameObject)
	{
		if (gameObject != null)
		{
			gameObject.transform.parent = PeepManager.Instance.PeepContainer.transform;
		}
		if (_data.endCondition == SetpieceAnimationEndCondition.PEEP_INTERACTIONS_ENDED && _peepsAnimating.Count == 0 && SetpieceAnimationCompleteCallback != null)
		{
			SetpieceAnimationCompleteCallback();
		}
	}

	/// <summary>
	/// Peeps still walking in lose their queue: street-to-street peeps walk off, the rest fade out.
	/// Animating peeps stop their current step and play their normal outro. Both dictionaries are
	/// then emptied, so later completion checks see no peeps.
	/// </summary>
	private void StopPeepsAnimations()
	{
		foreach (KeyValuePair<Peep, IProtoPeepIntroOutro> item in _peepsIntroing)
		{
			if (item.Key == null)
			{
				continue;
			}
			item.Key.transform.parent = PeepManager.Instance.PeepContainer.transform;
			PeepInteractionController component = item.Key.GetComponent<PeepInteractionController>();
			if (component != null)
			{
				component.ClearInteractions();
				if (item.Value.fromStreet && item.Value.toStreet)
				{
					component.RunInteraction(new PIWalkTo(null, null, null, true), null, false);
				}
				else
				{
					component.RunInteraction(new PIFadeOut(0.25f, true), null, false);
				}
			}
		}
		_peepsIntroing.Clear();
		foreach (KeyValuePair<Peep, IProtoPeepIntroOutro> item2 in _peepsAnimating)
		{
			if (!(item2.Key == null))
			{
				PeepInteractionController component2 = item2.Key.GetComponent<PeepInteractionController>();
				if (component2 != null)
				{
					component2.Stop(false);
					component2.ClearInteractions();
					PlayPeepOutro(item2.Value, item2.Key.gameObject);
				}
			}
		}
		_peepsAnimating.Clear();
	}

	/// <summary>
	/// Instantiates each prop at ROOT or at a named locator. A missing locator is skipped silently,
	/// and a missing prefab is logged. The optional animation and VFX are started, and the prop is
	/// recorded in _props for DestroyProps.
	/// </summary>
	private void StartPropsAnimations()
	{
		ProtoSetpiecePropAnimation[] propAnimations = _data.propAnimations;
		if (propAnimations == null)
		{
			return;
		}
		for (int i = 0; i < propAnimations.Length; i++)
		{
			ProtoSetpiecePropAnimation protoSetpiecePropAnimation = propAnimations[i];
			Transform parent = null;
			if (protoSetpiecePropAnimation.propSpawnLocatorName.Equals("ROOT"))
			{
				parent = ((_actor != null) ? _actor.transform : _locatorsParent);
			}
			else
			{
				parent = FindLocatorWithName(protoSetpiecePropAnimation.propSpawnLocatorName);
				if (parent == null)
				{
					continue;
				}
			}
			GameObject exists = SVAssetManager.Load<GameObject>(protoSetpiecePropAnimation.propPrefabName);
			if (exists == null)
			{
				Debug.LogError("Prefab with name " + protoSetpiecePropAnimation.propPrefabName + " not found");
				continue;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(exists);
			Transform transform = gameObject.transform;
			transform.parent = parent;
			transform.localPosition = Vector3.zero;
			// On a footprint rotated 90 degrees, the prop is mirrored along local z, so a scale of
			// (1,1,1) becomes (1,1,-1).
			if (!_ignoreRotation && _rotation != null && _rotation.IsFootprintRotated90Degrees)
			{
				Vector3 localScale = transform.localScale;
				transform.localScale = new Vector3(localScale.x, localScale.y, 0f - localScale.z);
			}
			transform.localRotation = Quaternion.identity;
			if (!string.IsNullOrEmpty(protoSetpiecePropAnimation.propAnimationName))
			{
				Animation componentInChildren = gameObject.GetComponentInChildren<Animation>();
				if (componentInChildren != null)
				{
					componentInChildren.Play(protoSetpiecePropAnimation.propAnimationName);
				}
				else
				{
					Debug.LogError("Prop animation (" + protoSetpiecePropAnimation.propAnimationName + ") was defined but no Animation component found on " + gameObject.name);
				}
			}
			if (!string.IsNullOrEmpty(protoSetpiecePropAnimation.propVfx) && !string.IsNullOrEmpty(protoSetpiecePropAnimation.propVfxAttachPoint))
			{
				GameObject exists2 = SVAssetManager.Load<GameObject>(protoSetpiecePropAnimation.propVfx);
				if (exists2 != null)
				{
					string path = protoSetpiecePropAnimation.propVfxAttachPoint;
					Transform transform2 = UIHelper.FindInChildren(gameObject.transform, path);
					if (transform2 != null)
					{
						GameObject gameObject2 = UnityEngine.Object.Instantiate(exists2);
						Transform transform3 = gameObject2.transform;
						transform3.parent = transform2;
						transform3.localPosition = Vector3.zero;
						transform3.localRotation = Quaternion.identity;
					}
				}
			}
			_props.Add(gameObject);
		}
	}

	/// <summary>
	/// A prop with a SetpieceProp component handles its own teardown; other props are destroyed
	/// directly. Entries that are already destroyed are skipped.
	/// </summary>
	private void DestroyProps()
	{
		int i = 0;
		for (int count = _props.Count; i < count; i++)
		{
			if (_props[i] != null)
			{
				SetpieceProp component = _props[i].GetComponent<SetpieceProp>();
				if (component != null)
				{
					component.DestroyProp();
				}
				else
				{
					UnityEngine.Object.Destroy(_props[i]);
				}
			}
		}
		_props.Clear();
	}

	/// <summary>
	/// Only one VFX object is held. It is parented to the actor, or to the locator parent when
	/// there is no actor.
	/// </summary>
	private void SpawnVFX()
	{
		if (!string.IsNullOrEmpty(_data.vfxPrefabName))
		{
			GameObject gameObject = SVAssetManager.Load<GameObject>(_data.vfxPrefabName);
			_vfx = UnityEngine.Object.Instantiate(gameObject);
			Transform transform = _vfx.transform;
			transform.parent = ((_actor != null) ? _actor.transform : _locatorsParent);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
	}

	private void DestroyVFX()
	{
		if (_vfx != null)
		{
			UnityEngine.Object.Destroy(_vfx);
			_vfx = null;
		}
	}

	/// <summary>
	/// Starts the actor model's in-progress clip. If there is no ModelReference, this does nothing
	/// silently.
	/// </summary>
	private void PlayInProgressAnimation()
	{
		if (_data == null || string.IsNullOrEmpty(_data.inProgressAnimation))
		{
			return;
		}
		if (_actor == null)
		{
			Debug.LogError("inProgressAnimation is not supported with SetpieceAnimation without an actor");
			return;
		}
		ModelReference component = _actor.GetComponent<ModelReference>();
		if (component != null)
		{
			Animation component2 = component.ModelInstance.GetComponent<Animation>();
			if (component2 != null)
			{
				component2.Play(_data.inProgressAnimation);
			}
			else
			{
				Debug.LogError("inProgressAnimation is defined for this SetpieceAnimation, but no Animation component found on " + _actor.name);
			}
		}
	}

	/// <summary>
	/// Plays the idle clip normally, unlike ResetSetpieceAnimation, which freezes the model on the
	/// clip's last frame.
	/// </summary>
	private void PlayIdleAnimation()
	{
		if (_data == null || string.IsNullOrEmpty(_data.idleAnimation))
		{
			return;
		}
		if (_actor == null)
		{
			Debug.LogError("idleAnimation is not supported with SetpieceAnimation without an actor");
			return;
		}
		ModelReference component = _actor.GetComponent<ModelReference>();
		if (component != null)
		{
			Animation component2 = component.ModelInstance.GetComponent<Animation>();
			if (component2 != null)
			{
				component2.Play(_data.idleAnimation);
			}
			else
			{
				Debug.LogError("idleAnimation is defined for this SetpieceAnimation, but no Animation component found on " + _actor.name);
			}
		}
	}
}
