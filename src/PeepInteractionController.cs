/*
 * Caches the peep's navigation agent, peep and animation controller from its own game object in
 * Start, so interactions can reach them; until Start runs they are null.
 */
using UnityEngine;

public class PeepInteractionController : InteractionController
{
    public NavigationAgent NavAgent { get; private set; }
	public Peep Peep { get; private set; }
    public PeepInteraction CurrentPeepInteraction { get { return CurrentInteraction as PeepInteraction; } }
	public PeepAnimationController PeepAnimationController { get; private set; }

	public void Start()
	{
		NavAgent = gameObject.GetComponent<NavigationAgent>();
		Peep = gameObject.GetComponent<Peep>();
		PeepAnimationController = gameObject.GetComponent<PeepAnimationController>();
	}
}
