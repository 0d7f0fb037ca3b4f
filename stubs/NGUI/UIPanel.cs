// Stand-in for NGUI's UIPanel (NGUI UI library stand-in): groups the widgets below it, with an alpha, a depth and
// an optional clip region (centre x,y and size z,w in the panel's space, moved by clipOffset) that scroll views
// scroll through.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
		SoftClip,
	}

	[SerializeField] private float mAlpha = 1f;
	[SerializeField] private int mDepth = 0;
	[SerializeField] private Clipping mClipping = Clipping.None;
	[SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] private Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] private Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>
	/// The clip region before scrolling: centre (x, y) and size (z, w).
	/// </summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>
	/// How far the content has been scrolled; the clip region moves by this much.
	/// </summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	/// <summary>
	/// The region the panel shows: the scrolled clip region, or the whole screen (in UI units) without clipping.
	/// </summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping == Clipping.None)
			{
				float h = UIRoot.GetPixelSizeAdjustment(gameObject);
				return new Vector4(0f, 0f, Screen.width * h, Screen.height * h);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	/// <summary>
	/// The region the drawn widgets are clipped to: centre (x, y) and size (z, w).
	/// </summary>
	public Vector4 drawCallClipRange
	{
		get { return finalClipRegion; }
	}

	public override Vector3[] worldCorners
	{
		get
		{
			if (mClipping == Clipping.None)
			{
				return null;
			}
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f;
			float y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			Transform t = cachedTransform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0, 0f)),
				t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}

	/// <summary>
	/// True when the world point lies inside the clip region of a panel that is not fully transparent.
	/// </summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mAlpha < 0.001f)
		{
			return false;
		}
		if (mClipping == Clipping.None)
		{
			return true;
		}
		Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
		Vector4 cr = finalClipRegion;
		return Mathf.Abs(p.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(p.y - cr.y) <= cr.w * 0.5f;
	}
}
