/*
 * Forwards goal setup and its callback to sePeepDialog, ignoring null goals.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SVSequence))]
public class GoalSequenceHelper : MonoBehaviour 
{
	public SESetPeepDialogGoal sePeepDialog;

	public void Setup(ProtoGoal goal, Action callback)
	{
		// A null goal returns without passing the callback on, so it is never invoked.
		if (goal == null)
		{
			return;
		}

		sePeepDialog.Setup(goal, callback);
	}
}
