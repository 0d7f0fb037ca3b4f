// Stand-in for NGUI's UIWidget (NGUI UI library stand-in): a rectangle of width x height around its pivot, with a
// colour and a depth. Nothing is drawn; the values are kept for the code and for whoever reads the screen.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	public delegate void OnDimensionsChanged();

	/// <summary>
	/// Called whenever width or height changes.
	/// </summary>
	public OnDimensionsChanged onChange;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected AspectRatioSource mKeepAspectRatio = AspectRatioSource.Free;
	[SerializeField] protected float mAspectRatio = 1f;

	public const int minWidth = 2;
	public const int minHeight = 2;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mKeepAspectRatio == AspectRatioSource.BasedOnWidth ? Mathf.RoundToInt(value / mAspectRatio) : mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mKeepAspectRatio == AspectRatioSource.BasedOnHeight ? Mathf.RoundToInt(value * mAspectRatio) : mWidth, value); }
	}

	/// <summary>
	/// With BasedOnWidth or BasedOnHeight, the current width/height ratio is kept from then on.
	/// </summary>
	public AspectRatioSource keepAspectRatio
	{
		get { return mKeepAspectRatio; }
		set
		{
			mKeepAspectRatio = value;
			if (value != AspectRatioSource.Free && mHeight > 0)
			{
				mAspectRatio = (float)mWidth / mHeight;
			}
		}
	}

	/// <summary>
	/// Changing the pivot keeps the rectangle where it is on screen by moving the transform.
	/// </summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				Vector3 before = worldCorners[0];
				mPivot = value;
				Vector3 after = worldCorners[0];
				cachedTransform.position = cachedTransform.position + (before - after);
			}
		}
	}

	/// <summary>
	/// Where the pivot sits in the rectangle: (0,0) bottom-left to (1,1) top-right.
	/// </summary>
	public Vector2 pivotOffset
	{
		get { return NGUIMath.GetPivotOffset(mPivot); }
	}

	/// <summary>
	/// Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.
	/// </summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	public Vector3 localCenter
	{
		get
		{
			Vector3[] corners = localCorners;
			return Vector3.Lerp(corners[0], corners[2], 0.5f);
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = t.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (mWidth != w || mHeight != h)
		{
			mWidth = w;
			mHeight = h;
			if (onChange != null)
			{
				onChange();
			}
		}
	}

	/// <summary>
	/// Snaps the widget to whole pixels.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		cachedTransform.localPosition = pos;
	}

	/// <summary>
	/// Puts each anchored edge at its target point (in the parent's space) and sizes and places the widget to fit;
	/// edges without a target stay where they are.
	/// </summary>
	protected override void OnAnchor()
	{
		Transform t = cachedTransform;
		Transform parent = t.parent;
		Vector3 pos = t.localPosition;
		Vector3 scale = t.localScale;
		Vector3[] own = localCorners;
		float left = pos.x + own[0].x * scale.x;
		float bottom = pos.y + own[0].y * scale.y;
		float right = pos.x + own[2].x * scale.x;
		float top = pos.y + own[2].y * scale.y;

		if (leftAnchor.target != null)
		{
			left = AnchorX(leftAnchor, parent);
		}
		if (rightAnchor.target != null)
		{
			right = AnchorX(rightAnchor, parent);
		}
		if (bottomAnchor.target != null)
		{
			bottom = AnchorY(bottomAnchor, parent);
		}
		if (topAnchor.target != null)
		{
			top = AnchorY(topAnchor, parent);
		}

		float sx = scale.x != 0f ? scale.x : 1f;
		float sy = scale.y != 0f ? scale.y : 1f;
		int w = Mathf.FloorToInt((right - left) / sx + 0.5f);
		int h = Mathf.FloorToInt((top - bottom) / sy + 0.5f);
		Vector2 offset = pivotOffset;
		pos.x = Mathf.Lerp(left, right, offset.x);
		pos.y = Mathf.Lerp(bottom, top, offset.y);
		t.localPosition = pos;
		SetDimensions(w, h);
	}

	private static Vector3[] TargetCornersIn(Transform target, Transform space)
	{
		Vector3[] corners = GetTargetCorners(target);
		if (space != null)
		{
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = space.InverseTransformPoint(corners[i]);
			}
		}
		return corners;
	}

	private static float AnchorX(AnchorPoint anchor, Transform space)
	{
		Vector3[] c = TargetCornersIn(anchor.target, space);
		return Mathf.Lerp(c[0].x, c[2].x, anchor.relative) + anchor.absolute;
	}

	private static float AnchorY(AnchorPoint anchor, Transform space)
	{
		Vector3[] c = TargetCornersIn(anchor.target, space);
		return Mathf.Lerp(c[0].y, c[2].y, anchor.relative) + anchor.absolute;
	}
}
