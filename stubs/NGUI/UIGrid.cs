// Stand-in for NGUI's UIGrid (NGUI UI library stand-in): lays its children out in cells of cellWidth x cellHeight,
// maxPerLine to a line (0 = one line), along rows (Horizontal) or columns (Vertical). It lays out when it starts
// and whenever it is enabled again or told to (repositionNow), then switches itself off until then.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = false;

	/// <summary>
	/// Called after every Reposition.
	/// </summary>
	public OnReposition onReposition;

	/// <summary>
	/// Setting it lays the grid out on the next frame.
	/// </summary>
	public bool repositionNow
	{
		set
		{
			if (value)
			{
				enabled = true;
			}
		}
	}

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	/// <summary>
	/// The children the grid lays out, in layout order.
	/// </summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = CollectChildren(transform, hideInactive);
		if (sorting == Sorting.Alphabetic)
		{
			StableSort(list, (a, b) => string.CompareOrdinal(a.name, b.name));
		}
		else if (sorting == Sorting.Horizontal)
		{
			StableSort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		}
		else if (sorting == Sorting.Vertical)
		{
			StableSort(list, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		}
		return list;
	}

	/// <summary>
	/// The children of parent in child order, the inactive ones left out when hideInactive
	/// (UITable's too).
	/// </summary>
	internal static List<Transform> CollectChildren(Transform parent, bool hideInactive)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf)
			{
				list.Add(t);
			}
		}
		return list;
	}

	/// <summary>
	/// Sorts by cmp, keeping the child order among equals (UITable's too).
	/// </summary>
	internal static void StableSort(List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<Transform> sorted = new List<Transform>(list);
		int index = 0;
		Dictionary<Transform, int> order = new Dictionary<Transform, int>();
		foreach (Transform t in list)
		{
			order[t] = index++;
		}
		sorted.Sort((a, b) =>
		{
			int c = cmp(a, b);
			return c != 0 ? c : order[a].CompareTo(order[b]);
		});
		list.Clear();
		list.AddRange(sorted);
	}

	/// <summary>
	/// The i-th child in layout order, or null.
	/// </summary>
	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	/// <summary>
	/// Makes trans a child of the grid and lays the grid out again.
	/// </summary>
	public void AddChild(Transform trans)
	{
		if (trans != null)
		{
			trans.parent = transform;
			Reposition();
		}
	}

	/// <summary>
	/// Puts every child in its cell now, then calls onReposition.
	/// </summary>
	public virtual void Reposition()
	{
		List<Transform> list = GetChildList();
		int x = 0;
		int y = 0;
		int maxX = 0;
		int maxY = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			Vector3 pos = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			t.localPosition = pos;
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (pivot != UIWidget.Pivot.TopLeft && list.Count > 0)
		{
			// Shift the block of cells so the pivot point of its extent sits at the grid's origin.
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			float extentX;
			float extentY;
			if (arrangement == Arrangement.Horizontal)
			{
				extentX = maxX * cellWidth;
				extentY = maxY * cellHeight;
			}
			else
			{
				extentX = maxY * cellWidth;
				extentY = maxX * cellHeight;
			}
			float fx = Mathf.Lerp(0f, extentX, po.x);
			float fy = Mathf.Lerp(-extentY, 0f, po.y);
			foreach (Transform t in list)
			{
				Vector3 pos = t.localPosition;
				pos.x -= fx;
				pos.y -= fy;
				t.localPosition = pos;
			}
		}

		if (onReposition != null)
		{
			onReposition();
		}
	}
}
