using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolling list filled by the ISVSimpleStreamingScrollPanel on the same object: on Start and
/// after every Clear it asks it for all the data, makes one cell from cellPrefab per item under
/// content (this object when unset), lets it fill each cell, and lays the cells out one after
/// another along the scroll direction, each as long as the provider's CellDim says.
/// </summary>
public class SVSimpleStreamingScrollPanel : MonoBehaviour
{
	public GameObject cellPrefab;
	public Transform content;
	public bool horizontal = true;

	private readonly List<GameObject> _cells = new List<GameObject>();
	private bool _fetching;

	private Transform Content
	{
		get { return content != null ? content : transform; }
	}

	private void Start()
	{
		Refill();
	}

	/// <summary>
	/// Removes every cell and fetches the data again.
	/// </summary>
	public void Clear()
	{
		foreach (GameObject cell in _cells)
		{
			if (cell != null)
			{
				cell.transform.parent = null;
				Destroy(cell);
			}
		}
		_cells.Clear();
		Refill();
	}

	private void Refill()
	{
		ISVSimpleStreamingScrollPanel provider = GetComponent<ISVSimpleStreamingScrollPanel>();
		if (provider == null || cellPrefab == null || _fetching)
		{
			return;
		}
		_fetching = true;
		provider.PerformFetch(data =>
		{
			_fetching = false;
			if (this == null || data == null)
			{
				return;
			}
			float along = 0f;
			foreach (object item in data)
			{
				GameObject cell = NGUITools.AddChild(Content.gameObject, cellPrefab);
				float size = provider.CellDim(item);
				cell.transform.localPosition = horizontal ? new Vector3(along + size * 0.5f, 0f, 0f) : new Vector3(0f, -(along + size * 0.5f), 0f);
				along += size;
				_cells.Add(cell);
				provider.PopulateCell(cell, item);
			}
		});
	}
}
