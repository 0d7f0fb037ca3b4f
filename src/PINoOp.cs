/*
 * Does nothing and finishes after a single frame.
 */
using UnityEngine;
using System.Collections;

public class PINoOp : PeepInteraction
{
	public override IEnumerator Run(InteractionController controller)
	{
		yield return null;
	}
}
