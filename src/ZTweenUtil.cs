using UnityEngine;

/// <summary>
/// Update bodies for ZTween custom tweens that change an alpha or a material colour.
/// </summary>
public static class ZTweenUtil
{
	/// <summary>
	/// Sets the rect's alpha to the eased value between from and to (floats).
	/// </summary>
	public static void AlphaUpdate(UIRect rect, object from, object to, ZTween.EaseFunction ease, float ratio)
	{
		if (rect == null)
		{
			return;
		}
		rect.alpha = ease((float)from, (float)to, ratio);
	}

	/// <summary>
	/// Sets the material's colour to the eased colour between from and to (Colors), channel by
	/// channel.
	/// </summary>
	public static void ColorUpdate(Material material, object from, object to, ZTween.EaseFunction ease, float ratio)
	{
		if (material == null)
		{
			return;
		}
		Color start = (Color)from;
		Color end = (Color)to;
		material.color = new Color(
			ease(start.r, end.r, ratio),
			ease(start.g, end.g, ratio),
			ease(start.b, end.b, ratio),
			ease(start.a, end.a, ratio));
	}
}
