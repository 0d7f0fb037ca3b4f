// Stand-in for NGUI's TweenColor (NGUI UI library stand-in): tweens the colour of the widget on its object
// from -> to.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	private UIWidget mWidget;
	private bool mCached;

	private UIWidget widget
	{
		get
		{
			if (!mCached)
			{
				mCached = true;
				mWidget = GetComponent<UIWidget>();
			}
			return mWidget;
		}
	}

	public Color value
	{
		get { return widget != null ? widget.color : Color.white; }
		set
		{
			if (widget != null)
			{
				widget.color = value;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>
	/// Fades go's widget from its current colour to color over duration seconds; at once when duration is 0.
	/// </summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
