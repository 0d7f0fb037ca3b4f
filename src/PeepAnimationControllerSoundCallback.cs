/*
 * Handles the sound events written by PeepAnimationController, starting or stopping the named
 * sound on this object. Stopping uses the event's fade time.
 */
using UnityEngine;

public class PeepAnimationControllerSoundCallback : MonoBehaviour
{
	public void PeepAnimationControllerTriggerSoundCallback(AnimationEvent ae)
	{
		SVSoundManager.Instance.PlaySoundEvent(ae.stringParameter, this.gameObject);
	}
	public void PeepAnimationControllerCancelSoundCallback(AnimationEvent ae)
	{
		SVSoundManager.Instance.StopSoundFromWorldSource(ae.stringParameter, this.gameObject, ae.floatParameter);
	}
}
