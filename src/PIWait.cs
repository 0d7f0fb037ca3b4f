/*
 * Plays the chosen wait animation on the peep, set to loop, then yields once per frame until the
 * supplied end condition returns true, which ends the interaction.
 */
using System.Collections;
using UnityEngine;

public class PIWait : PeepInteraction
{
	public delegate bool EndConditionDelegate();
	EndConditionDelegate _endConditionFunc;
	string _waitAnimName;

	public PIWait(EndConditionDelegate endCondition, string waitAnimation="waiting")
	{
		_endConditionFunc = endCondition;
		_waitAnimName = (string.IsNullOrEmpty(waitAnimation)) ? "waiting" : waitAnimation;
	}

	public override IEnumerator Run(InteractionController controller)
	{
		PeepInteractionController pic = controller as PeepInteractionController;

		pic.PeepAnimationController.PlayAnimation(_waitAnimName);
		if (pic.PeepAnimationController.CurrentAnimationClip != null) {
			pic.PeepAnimationController.CurrentAnimationClip.wrapMode = WrapMode.Loop;
		}

		// The condition is checked before the first yield, so one that is already true ends the
		// run in the same frame.
		while (!_endConditionFunc()) {
			yield return null;
		}
	}
}
