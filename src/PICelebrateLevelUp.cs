/*
 * Makes a peep dance in a loop while turning toward where the main camera stood at the start, then
 * queues a walk interaction. The dance lasts as long as the static flag stays set. The flag is
 * shared by every instance, so clearing it ends all running celebrations on their next frame. If
 * the flag is already false when Run starts, the dance ends at once.
 */
using UnityEngine;
using System.Collections;

public class PICelebrateLevelUp : PeepInteraction
{
	public static bool keepRunning = false;

	public override IEnumerator Run(InteractionController controller)
	{
		PeepInteractionController pic = controller as PeepInteractionController;
		
		string celebrateAnimMapping = "dance";
		if (pic.PeepAnimationController.ContainsMapping(celebrateAnimMapping))
		{
			pic.PeepAnimationController.PlayAnimation(celebrateAnimMapping);

			if (pic.PeepAnimationController.CurrentAnimationClip != null)
			{
				pic.PeepAnimationController.CurrentAnimationClip.wrapMode = WrapMode.Loop;
			}

			// The camera position is read once, so later camera moves do not change the target.
			Vector3 cameraPosition = Camera.main.transform.position;
			bool turning = true;
			while (keepRunning)
			{
				// Once facing is reached, turning stops but the dance continues until the flag
				// clears.
				if (turning)
				{
					if (TurnTowardPosition(pic.Peep.transform, cameraPosition, Time.deltaTime, 4f))
					{
						turning = false;
					}
				}
				yield return null;
			}
		}
		else
		{
			Debug.LogError("No animation mapping: " + celebrateAnimMapping);
		}

		// immediately do next interaction (ignoring queue!)
		pic.EnqueueInteraction(new PIWalkTo(null, null, null, true));
	}

	private bool TurnTowardPosition(Transform character, Vector3 position, float deltaTime, float rotSpeed)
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
