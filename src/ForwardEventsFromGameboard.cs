using UnityEngine;

/// <summary>
/// Turns touches on a world object into NGUI-style events on target, so a 3D object (a pick in
/// the city) is clicked like a UI button: with onClick a tap becomes OnClick on target and counts
/// as handled.
/// </summary>
public class ForwardEventsFromGameboard : SVTouchBehavior
{
	public GameObject target;
	public bool onClick;

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (onClick && target != null && gesture is SVTapEvent)
		{
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			return true;
		}
		return false;
	}
}
