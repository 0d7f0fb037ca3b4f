/*
 * Defines what a streaming scroll panel needs: filling a cell from a data object, and fetching
 * either in offset and limit pages or through a list callback with per-item cell sizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface ISVStreamingScrollPanel
{
	void PopulateCell(GameObject cell, object data);
	void PerformFetch(int fetchOffset, int fetchLimit, SVStreamingScrollPanelDataManager.FetchDataCallback callback);
}

public interface ISVSimpleStreamingScrollPanel
{
	void PopulateCell(GameObject cell, object data);
	void PerformFetch(Action<List<object>> callback);
	float CellDim(object data);
}
