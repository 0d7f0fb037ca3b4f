using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A widget that lays its active children out in a Rows x Columns grid filling its own rectangle:
/// row by row from the top left, each child in the middle of its cell.
/// </summary>
public class UIGridWidget : UIWidget
{
	public float Rows = 1f;
	public float Columns = 1f;

	private void Start()
	{
		Reposition();
	}

	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		int columns = Mathf.Max(1, Mathf.RoundToInt(Columns));
		int rows = Mathf.Max(Mathf.Max(1, Mathf.RoundToInt(Rows)), Mathf.CeilToInt(children.Count / (float)columns));
		Vector3[] corners = localCorners;
		float left = corners[0].x;
		float top = corners[1].y;
		float cellWidth = width / (float)columns;
		float cellHeight = height / (float)rows;
		for (int i = 0; i < children.Count; i++)
		{
			int column = i % columns;
			int row = i / columns;
			Vector3 position = children[i].localPosition;
			position.x = left + cellWidth * (column + 0.5f);
			position.y = top - cellHeight * (row + 0.5f);
			children[i].localPosition = position;
		}
	}
}
