using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scroll view whose items (the children of the grid under it) can be snapped to: snapping to an
/// item scrolls so it sits in the middle of the clip region, as far as the content allows.
/// </summary>
[RequireComponent(typeof(UIScrollView))]
public class UISnappedDraggablePanel : MonoBehaviour
{
	public UIGrid grid;

	public void SnapToIndexWithMomentum(int index)
	{
		UIScrollView scrollView = GetComponent<UIScrollView>();
		UIGrid itemGrid = grid != null ? grid : GetComponentInChildren<UIGrid>();
		if (scrollView == null || itemGrid == null)
		{
			return;
		}
		List<Transform> items = itemGrid.GetChildList();
		if (index < 0 || index >= items.Count)
		{
			return;
		}
		UIPanel panel = scrollView.panel;
		Vector4 clip = panel != null ? panel.finalClipRegion : Vector4.zero;
		Vector3 item = transform.InverseTransformPoint(items[index].position);
		Vector3 offset = new Vector3(
			scrollView.canMoveHorizontally ? clip.x - item.x : 0f,
			scrollView.canMoveVertically ? clip.y - item.y : 0f,
			0f);
		scrollView.MoveRelative(offset);
		scrollView.RestrictWithinBounds(true, scrollView.canMoveHorizontally, scrollView.canMoveVertically);
	}
}
