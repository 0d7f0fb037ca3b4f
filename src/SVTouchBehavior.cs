using UnityEngine;

/// <summary>
/// A component that reacts to touches on its object. The object's SVTouchDelegate hands each
/// gesture to its behaviors in order; OnTouch returns true when it handled the gesture.
/// </summary>
public class SVTouchBehavior : MonoBehaviour
{
	public virtual bool OnTouch(SVGestureEvent gesture)
	{
		return false;
	}
}
