/*
 * Keeps a peep facing a building while the peep stays inside a box around it. The look ends when
 * item placement finishes, the target is gone or the peep leaves the box. The constructor
 * subscribes to the static placement-finished notification, and both the handler and the end of
 * Run unsubscribe, so the subscription is removed however the look ends. The "reaction" animation
 * plays only when placement finished, and then a walk interaction is queued.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PILookAtBuilding : PeepInteraction
{
	GameObject _targetEntity;
	float _halfWidth;
	float _halfHeight;
	bool _done;
	
	public PILookAtBuilding(GameObject targetEntity)
	{
		_targetEntity = targetEntity;
		SVEngineNotifications.PlacementDone += OnPlacementDone;

		SVObstruction so = targetEntity.GetComponent<SVObstruction>();
		// The half extents start at 100 and grow by 0.51 of the obstruction's size on each axis,
		// converted to iso units.
		_halfWidth = 100;
		_halfHeight = 100;
		
		if (so != null)
		{
			_halfWidth += SVObstructionManager.ObstructionToIso((float)so.currentSizeX * 0.51f);
			_halfHeight += SVObstructionManager.ObstructionToIso((float)so.currentSizeZ * 0.51f);
		}
	}

	void OnPlacementDone(GameObject movedItem, bool result)
	{
		_done = true;
		SVEngineNotifications.PlacementDone -= OnPlacementDone;
	}
	
	public override IEnumerator Run(InteractionController controller)
	{
		GameObject peepObject = controller.gameObject;
		PeepInteractionController pic = controller as PeepInteractionController;
		NavigationAgent agent = pic.NavAgent;
		string animMapping = "stand and look";
		
		if (pic.PeepAnimationController.ContainsMapping(animMapping))
		{
			pic.PeepAnimationController.PlayAnimation(animMapping);
			
			while (!_done)
			{
				if (_targetEntity == null) break;

				Vector3 pos = _targetEntity.transform.position;
				Vector3 peepPos = peepObject.transform.position;

				if (peepPos.x <= pos.x + _halfWidth && peepPos.x >= pos.x - _halfWidth &&
				    peepPos.z <= pos.z + _halfHeight && peepPos.z >= pos.z - _halfHeight)
				{
					agent.Face(_targetEntity.transform.position);
				}
				else
				{
					break;
				}
				yield return null;
			}
			
			if (_done)
			{
				InteractionHelpers.PlayAnimationBlocking(peepObject, "reaction");
			}
		}
		else
		{
			Debug.LogError("No animation mapping: " + animMapping);
		}

		SVEngineNotifications.PlacementDone -= OnPlacementDone;

		// immediately do next interaction (ignoring queue!)
		pic.EnqueueInteraction(new PIWalkTo(null, null, null, true));
	}
}
