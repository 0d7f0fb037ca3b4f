/*
 * Plays the named animation, and the configured sound, on this peep whenever the global peep event
 * is raised. The event is static, so one raise reaches every started listener, which is why
 * OnDestroy unsubscribes.
 */
using System;
using UnityEngine;

public class PeepEventListener : MonoBehaviour
{
	[SerializeField]
    protected string _animationSound = string.Empty;

	private PeepAnimationController _animationController;
	private NavigationAgent _navigationAgent; // IsPaused is on this. Optional.

	private static event Action<string> GlobalPeepEvent;

	public static void RaiseGlobalPeepEvent(string eventId)
	{
		if (GlobalPeepEvent != null)
		{
			GlobalPeepEvent(eventId);
		}
	}

	private void Start()
	{
		GlobalPeepEvent += HandleEvent;
		_animationController = GetComponent<PeepAnimationController>();
		_navigationAgent = GetComponent<NavigationAgent>();
	}

	private void OnDestroy()
	{
		GlobalPeepEvent -= HandleEvent;
	}

	public void HandleEvent(string eventId)
	{
		if (_animationSound != null)
		{
			SVSoundManager.Instance.PlaySoundEvent(_animationSound, _animationController.gameObject);
		}
		
		float animLength = _animationController.PlayAnimation(eventId);
		
		// Pauses steering for the animation's length. Steering that is already paused is left
		// alone, and no resume is scheduled for it.
		if (_navigationAgent != null && _navigationAgent.Steering.IsPaused == false)
		{
			_navigationAgent.Steering.IsPaused = true;
			this.Invoke("ResumePeepTween", animLength);
		}
	}

	private void ResumePeepTween()
	{
		_navigationAgent.Steering.IsPaused = false;
	}
}
