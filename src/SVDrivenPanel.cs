using UnityEngine;

/// <summary>
/// Drives the scroll view it sits on (or finds above it) from code: GotoItem scrolls so that an
/// item of the list sits in the middle of the visible region, as far as the content allows.
/// </summary>
public class SVDrivenPanel : MonoBehaviour
{
	[SerializeField] protected UIScrollView _scrollView;

	public void GotoItem(Transform item)
	{
		if (item == null)
		{
			return;
		}
		UIScrollView scrollView = _scrollView != null ? _scrollView : GetComponentInParent<UIScrollView>();
		if (scrollView == null)
		{
			scrollView = GetComponentInChildren<UIScrollView>();
		}
		if (scrollView == null)
		{
			return;
		}
		UIPanel panel = scrollView.panel;
		Vector4 clip = panel != null ? panel.finalClipRegion : Vector4.zero;
		Vector3 itemPosition = scrollView.transform.InverseTransformPoint(item.position);
		Vector3 offset = new Vector3(
			scrollView.canMoveHorizontally ? clip.x - itemPosition.x : 0f,
			scrollView.canMoveVertically ? clip.y - itemPosition.y : 0f,
			0f);
		scrollView.MoveRelative(offset);
		scrollView.RestrictWithinBounds(true, scrollView.canMoveHorizontally, scrollView.canMoveVertically);
	}
}
