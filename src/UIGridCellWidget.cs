using UnityEngine;

/// <summary>
/// A grid cell: a widget that wraps what is put under it. Its size is the bounds of its content
/// plus the buffer set by SetBufferSizes, so a UIGrid or UIGridWidget can space cells by it.
/// </summary>
public class UIGridCellWidget : UIWidget
{
	[SerializeField] protected int _bufferWidth;
	[SerializeField] protected int _bufferHeight;

	/// <summary>
	/// Extra width and height around the content; resizes the cell to fit.
	/// </summary>
	public void SetBufferSizes(int bufferWidth, int bufferHeight)
	{
		_bufferWidth = bufferWidth;
		_bufferHeight = bufferHeight;
		FitToContent();
	}

	private void LateUpdate()
	{
		FitToContent();
	}

	/// <summary>
	/// Sizes the cell to its content's bounds plus the buffer (just the buffer while empty).
	/// </summary>
	public void FitToContent()
	{
		int w = _bufferWidth;
		int h = _bufferHeight;
		if (transform.childCount > 0)
		{
			Bounds bounds = NGUITools.CalculateRelativeWidgetBounds(transform);
			w += Mathf.CeilToInt(bounds.size.x);
			h += Mathf.CeilToInt(bounds.size.y);
		}
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (w != width || h != height)
		{
			SetDimensions(w, h);
		}
	}
}
