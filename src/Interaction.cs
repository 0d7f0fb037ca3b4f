/*
 * Base for an action that an InteractionController runs as a coroutine, then exits.
 */
using System.Collections;

public abstract class Interaction
{
	public abstract IEnumerator Run(InteractionController controller);
	
	public void Exit()
	{
		OnExit();
	}
	
	protected virtual void OnExit()
	{
	}
}
