using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a touchable world object (beside its collider) and hands the gestures that hit it to
/// its touch behaviors, in list order, until one handles it. With SwallowTaps a tap counts as
/// handled even when no behavior took it, so it never reaches the ground behind. visitEnabled says
/// whether the object reacts while visiting another city.
/// </summary>
public class SVTouchDelegate : MonoBehaviour
{
	public List<SVTouchBehavior> TouchBehaviors = new List<SVTouchBehavior>();
	public TouchDelegateType Type = TouchDelegateType.entity;
	public bool visitEnabled;
	public bool SwallowTaps;

	/// <summary>
	/// True when a behavior handled the gesture (or it is a tap and taps are swallowed).
	/// </summary>
	public bool OnTouch(SVGestureEvent gesture)
	{
		if (TouchBehaviors != null)
		{
			foreach (SVTouchBehavior behavior in TouchBehaviors.ToArray())
			{
				if (behavior != null && behavior.enabled && behavior.OnTouch(gesture))
				{
					return true;
				}
			}
		}
		return SwallowTaps && gesture is SVTapEvent;
	}
}
