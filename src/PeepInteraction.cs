/*
 * Base for peep interactions, which refuse interruption unless overridden.
 */
using UnityEngine;

public abstract class PeepInteraction : Interaction
{
	public virtual bool CanInterrupt()
	{
		return false;
	}
}
