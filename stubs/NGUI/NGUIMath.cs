// Stand-in for NGUI's NGUIMath (NGUI UI library stand-in): the pivot arithmetic the game uses.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>
	/// Where a pivot sits in its rectangle: x 0 left, 0.5 centre, 1 right; y 0 bottom, 0.5 centre, 1 top.
	/// </summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
		{
			v.x = 0.5f;
		}
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
		{
			v.x = 1f;
		}

		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
		{
			v.y = 0.5f;
		}
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight)
		{
			v.y = 1f;
		}
		return v;
	}
}
