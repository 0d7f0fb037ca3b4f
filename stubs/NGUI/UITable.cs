// Stand-in for NGUI's UITable (NGUI UI library stand-in): lays its children out in a table whose cells take each
// child's own size (the box around its widgets), columns to a row (0 = one row), rows going down or up, with
// padding around every cell. It lays out when it starts and when told to (repositionNow), late in the frame so
// the children have their sizes for that frame.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;

	/// <summary>
	/// Called after every Reposition.
	/// </summary>
	public OnReposition onReposition;

	private bool mReposition;

	/// <summary>
	/// Setting it lays the table out at the end of this frame.
	/// </summary>
	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	protected virtual void Start()
	{
		mReposition = true;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition)
		{
			Reposition();
		}
		enabled = false;
	}

	/// <summary>
	/// The children the table lays out, in layout order.
	/// </summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = UIGrid.CollectChildren(transform, hideInactive);
		if (sorting == Sorting.Alphabetic)
		{
			UIGrid.StableSort(list, (a, b) => string.CompareOrdinal(a.name, b.name));
		}
		return list;
	}

	/// <summary>
	/// Places every child in its cell now, then calls onReposition.
	/// </summary>
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int count = children.Count;
		int cols = columns > 0 ? columns : Mathf.Max(count, 1);
		int rows = (count + cols - 1) / cols;

		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Mathf.Max(rows, 1)];
		for (int i = 0; i < count; ++i)
		{
			Transform t = children[i];
			Bounds b = NGUITools.CalculateRelativeWidgetBounds(t);
			Vector3 scale = t.localScale;
			b = new Bounds(Vector3.Scale(b.center, scale), Vector3.Scale(b.size, scale));
			bounds[i] = b;
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
		}

		float y = 0f;
		for (int row = 0; row < rows; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols; ++col)
			{
				int i = row * cols + col;
				if (i >= count)
				{
					break;
				}
				Transform t = children[i];
				Bounds b = bounds[i];
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - b.min.x;
				if (direction == Direction.Down)
				{
					pos.y = -y - padding.y - b.max.y;
				}
				else
				{
					pos.y = y + padding.y - b.min.y;
				}
				t.localPosition = pos;
				x += colWidth[col] + padding.x * 2f;
			}
			y += rowHeight[row] + padding.y * 2f;
		}

		if (onReposition != null)
		{
			onReposition();
		}
	}
}
