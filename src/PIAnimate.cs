/*
 * Plays one animation on a peep, by mapping name or by clip, and can first turn the peep toward a
 * point, one step per frame. It then waits before the interaction ends. A positive requested
 * duration loops the clip and sets the wait, less the time spent turning. Otherwise the wait is
 * the length the animation controller returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PIAnimate : PeepInteraction
{
	protected string _animName;
	protected float _duration;
	protected AnimationClip _animClip;
	protected Vector3? _facePosition;
	
	public PIAnimate(string animName, float duration = -1, Vector3? facePosition = null)
	{
		_animName = animName;
		_duration = duration;
		_facePosition = facePosition;
	}
	
	public PIAnimate(AnimationClip animClip, float duration = -1, Vector3? facePosition = null)
	{
		_animClip = animClip;
		_duration = duration;
		_facePosition = facePosition;
	}

	public override IEnumerator Run(InteractionController controller)
	{
		PeepInteractionController pic = controller as PeepInteractionController;
		
		if (_animName != null && pic.PeepAnimationController.ContainsMapping(_animName) == false)
		{
			Debug.LogError("No animation mapping: " + _animName);
			yield break;
		}
		
		float duration;
		if (_animName != null)
		{
			duration = pic.PeepAnimationController.PlayAnimation(_animName);  
		}
		else
		{
			duration = pic.PeepAnimationController.PlayAnimationClip(_animClip);
		}
		
		// The requested duration may outlast the clip, so the clip is set to loop. The wrap mode
		// is set on the clip object itself.
		if (_duration > 0 && pic.PeepAnimationController.CurrentAnimationClip != null)
		{
				pic.PeepAnimationController.CurrentAnimationClip.wrapMode = WrapMode.Loop;
		}

		if (_facePosition.HasValue)
		{
			float startTurnTime = Time.time;
			while (true)
			{
				if (TurnTowardPosition(pic.Peep.transform, _facePosition.Value, Time.deltaTime, 4f))
				{
					break;
				}
				yield return null;
			}
			
			float turnTime = Time.time - startTurnTime;
			// Example: 3 seconds requested and a 0.5 second turn leave a 2.5 second wait. A result
			// of 0 falls back to the length the controller returned.
			_duration = Mathf.Max(0f, _duration - turnTime);
		}
		
		if (_duration > 0)
		{
			yield return new WaitForSeconds(_duration);
		}
		else
		{
			yield return new WaitForSeconds(duration);
		}
	}
	
	/// <summary>
	/// Turns one step in the horizontal plane and returns true once the dot product exceeds 0.99,
	/// which is about 8 degrees. At speed 4 and a 0.02 second frame the step is 0.08 radians, so
	/// with 1 radian left the slerp moves 8% of the way.
	/// </summary>
	private bool TurnTowardPosition(
		Transform character,
		Vector3 position,
		float deltaTime,
		float rotSpeed
		)
	{
		
		Vector3 currentFacingDir = character.forward;
		Vector3 targetFacingDir = (position - character.position);
		targetFacingDir.y = 0;
		targetFacingDir = targetFacingDir.normalized;
		float dot = Vector3.Dot(currentFacingDir, targetFacingDir);
		if (dot > .99f)
		{
			return true;
		}
		
		float rads = Mathf.Acos(dot);
		float rotationDistance = rotSpeed * Time.deltaTime;
		float wayThere = Mathf.Clamp(rotationDistance / rads, 0f, 1f);
		Vector3 newFacing = Vector3.Slerp(character.forward, targetFacingDir, wayThere);
		Vector3 looky = character.position + (newFacing * 10);
		character.LookAt(looky, Vector3.up);
		
		return false;
	}
}
