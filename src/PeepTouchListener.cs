using System;
using UnityEngine;

/// <summary>
/// Put on a pedestrian so that it can be tapped: a tap on it raises OnTapPeep with the
/// pedestrian, for whatever it is playing (an ambient animation gives its XP this way).
/// </summary>
public class PeepTouchListener : SVTouchBehavior
{
	public static event Action<GameObject> OnTapPeep;

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (!(gesture is SVTapEvent) || OnTapPeep == null)
		{
			return false;
		}
		OnTapPeep(gameObject);
		return true;
	}
}
