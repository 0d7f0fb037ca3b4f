using UnityEngine;

/// <summary>
/// A widget that always covers the whole screen (it takes the UI's full-screen size every frame);
/// with autoResizeBoxCollider the box collider on its object is kept the same size, so it catches
/// every touch not taken by something above it.
/// </summary>
public class UIFullScreenWidget : UIWidget
{
	public bool autoResizeBoxCollider;

	private void Start()
	{
		Resize();
	}

	private void LateUpdate()
	{
		Resize();
	}

	public void Resize()
	{
		SVUIManager ui = SVUIManager.Instance;
		if (ui == null)
		{
			return;
		}
		Vector3 size = ui.FullScreenDimensions;
		int w = Mathf.CeilToInt(size.x);
		int h = Mathf.CeilToInt(size.y);
		if (w != width || h != height)
		{
			SetDimensions(w, h);
		}
		if (autoResizeBoxCollider)
		{
			BoxCollider box = GetComponent<BoxCollider>();
			if (box != null)
			{
				box.center = localCenter;
				box.size = new Vector3(w, h, 1f);
			}
		}
	}
}
