// Stand-in for NGUI's UIRoot (NGUI UI library stand-in): the top of the UI. The screen is manualHeight UI units
// tall whatever its pixel height; the root's transform carries the matching scale as its prefab gives it.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	/// <summary>
	/// UI units per screen pixel.
	/// </summary>
	public float pixelSizeAdjustment
	{
		get
		{
			int h = Screen.height;
			return h > 0 ? (float)manualHeight / h : 1f;
		}
	}

	/// <summary>
	/// UI units per screen pixel for the root above go; 1 when go is under no root.
	/// </summary>
	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return root != null ? root.pixelSizeAdjustment : 1f;
	}
}
