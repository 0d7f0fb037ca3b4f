using UnityEngine;

/// <summary>
/// Keeps the box collider on its object the size of the widget on it (or the full screen when
/// there is no widget), so a resized screen stays fully covered.
/// </summary>
public class CityUIRefreshBoxColliderOnResize : MonoBehaviour
{
	private void LateUpdate()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null)
		{
			return;
		}
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			box.center = widget.localCenter;
			box.size = new Vector3(widget.width, widget.height, 1f);
		}
		else if (SVUIManager.Instance != null)
		{
			Vector3 size = SVUIManager.Instance.FullScreenDimensions;
			box.center = Vector3.zero;
			box.size = new Vector3(size.x, size.y, 1f);
		}
	}
}
