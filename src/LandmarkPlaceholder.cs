/*
 * Flashes localized lock text, looked up by this object's name, at screen center on tap.
 */
using UnityEngine;

public class LandmarkPlaceholder : SVTouchBehavior
{
	public override bool OnTouch(SVGestureEvent gesture)
	{
		bool result = false;
		if (gesture is SVTapEvent)
		{
			string text = Wellezo.Dravalin.ZLocalization.ZLoc.T2("Dialogs", this.gameObject.name + "_lockText", new object[0]);
			SVFlyOffTextManager.Instance.SpawnTextScreenCenter(text, 3.5f, Color.white, false, true, false, 0.1f);
			// Only taps report handled; other gestures return false.
			result = true;
		}
		return result;
	}
}
