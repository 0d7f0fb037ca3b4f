/*
 * Landmark states; UNINITIALIZED is fifth from zero, so default(LandmarkState) is LOCKED, not
 * UNINITIALIZED.
 */
using UnityEngine;

namespace SimCity
{
	public enum LandmarkState 
	{
		LOCKED,
		TIMER_IN_PROGRESS,
		WAIT_FOR_TAP,
		UNLOCKED,
		ACTIVE,
		UNINITIALIZED
	}
}
