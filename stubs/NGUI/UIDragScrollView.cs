// Stand-in for NGUI's UIDragScrollView (NGUI UI library stand-in): put on a scroll view's items, it hands their
// presses and drags to the scroll view, so dragging an item scrolls the list.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	private void Start()
	{
		if (scrollView == null)
		{
			scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}

	private void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy)
		{
			scrollView.Press(pressed);
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy)
		{
			scrollView.Drag();
		}
	}
}
