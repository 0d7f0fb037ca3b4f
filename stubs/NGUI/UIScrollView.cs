// Stand-in for NGUI's UIScrollView (NGUI UI library stand-in): scrolls the widgets under it through its panel's
// clip region. Dragging moves the content with the finger; on release, and when asked, the content is pulled back
// so it covers the clip region. Moving the content shifts this object and moves the clip offset the other way, so
// the clip region stays put on screen.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	private UIPanel mPanel;
	private bool mPressed;
	private bool mDragStarted;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	/// <summary>
	/// The box around the content, in this object's space.
	/// </summary>
	public Bounds bounds
	{
		get { return NGUITools.CalculateRelativeWidgetBounds(transform); }
	}

	/// <summary>
	/// Moves the content by offset (in the parent's space) while the clip region stays where it is.
	/// </summary>
	public void MoveRelative(Vector3 offset)
	{
		transform.localPosition = transform.localPosition + offset;
		UIPanel p = panel;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= offset.x;
			co.y -= offset.y;
			p.clipOffset = co;
		}
	}

	/// <summary>
	/// Scrolls so the clip region sits x of the way from the content's left to its right edge and y of the way
	/// from its top to its bottom (0,0 = top-left).
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null)
		{
			return;
		}
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		if (left > right)
		{
			left = right = (left + right) * 0.5f;
		}
		if (bottom > top)
		{
			bottom = top = (bottom + top) * 0.5f;
		}
		float cx = canMoveHorizontally ? Mathf.Lerp(left, right, x) : clip.x;
		float cy = canMoveVertically ? Mathf.Lerp(top, bottom, y) : clip.y;
		MoveRelative(new Vector3(clip.x - cx, clip.y - cy, 0f));
	}

	/// <summary>
	/// Scrolls back to the top-left of the content.
	/// </summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, false);
	}

	/// <summary>
	/// Pulls the content back (on the allowed axes) so it covers the clip region; a content smaller than the region
	/// goes to its top-left. True when anything moved.
	/// </summary>
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		UIPanel p = panel;
		if (p == null)
		{
			return false;
		}
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		float clipLeft = clip.x - clip.z * 0.5f;
		float clipRight = clip.x + clip.z * 0.5f;
		float clipBottom = clip.y - clip.w * 0.5f;
		float clipTop = clip.y + clip.w * 0.5f;

		Vector3 shift = Vector3.zero;
		if (horizontal && canMoveHorizontally)
		{
			if (b.size.x < clip.z || b.min.x > clipLeft)
			{
				shift.x = clipLeft - b.min.x;
			}
			else if (b.max.x < clipRight)
			{
				shift.x = clipRight - b.max.x;
			}
		}
		if (vertical && canMoveVertically)
		{
			if (b.size.y < clip.w || b.max.y < clipTop)
			{
				shift.y = clipTop - b.max.y;
			}
			else if (b.min.y > clipBottom)
			{
				shift.y = clipBottom - b.min.y;
			}
		}
		if (shift.sqrMagnitude > 0.0001f)
		{
			MoveRelative(shift);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A finger went down on (pressed) or came up from the scroll view's content.
	/// </summary>
	public void Press(bool pressed)
	{
		if (pressed)
		{
			mPressed = true;
			mDragStarted = false;
		}
		else if (mPressed)
		{
			mPressed = false;
			if (mDragStarted)
			{
				mDragStarted = false;
				RestrictWithinBounds(false, canMoveHorizontally, canMoveVertically);
				if (onDragFinished != null)
				{
					onDragFinished();
				}
			}
		}
	}

	/// <summary>
	/// The pressed finger moved (UICamera.currentTouch): the content follows it on the allowed axes.
	/// </summary>
	public void Drag()
	{
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		if (!mPressed || touch == null)
		{
			return;
		}
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null)
			{
				onDragStarted();
			}
		}

		Camera cam = UICamera.currentCamera;
		Transform parent = transform.parent;
		Vector3 offset;
		if (cam != null)
		{
			Vector3 from = cam.ScreenToWorldPoint(new Vector3(touch.pos.x - touch.delta.x, touch.pos.y - touch.delta.y, 0f));
			Vector3 to = cam.ScreenToWorldPoint(new Vector3(touch.pos.x, touch.pos.y, 0f));
			if (parent != null)
			{
				from = parent.InverseTransformPoint(from);
				to = parent.InverseTransformPoint(to);
			}
			offset = to - from;
		}
		else
		{
			float h = UIRoot.GetPixelSizeAdjustment(gameObject);
			offset = new Vector3(touch.delta.x * h, touch.delta.y * h, 0f);
		}
		offset.z = 0f;
		if (!canMoveHorizontally)
		{
			offset.x = 0f;
		}
		if (!canMoveVertically)
		{
			offset.y = 0f;
		}
		MoveRelative(offset);
	}
}
