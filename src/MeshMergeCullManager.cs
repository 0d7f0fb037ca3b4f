using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hides the merged city meshes (the combined meshes under the MeshMergeManager) that lie wholly
/// outside the main camera's view and shows them again when they come into it, checked once per
/// frame after the camera has moved.
/// </summary>
public class MeshMergeCullManager : MonoBehaviour
{
	private readonly List<MeshRenderer> _renderers = new List<MeshRenderer>();

	void LateUpdate()
	{
		Camera camera = Camera.main;
		MeshMergeManager merger = MeshMergeManager.Instance;
		if (camera == null || merger == null)
		{
			return;
		}
		_renderers.Clear();
		_renderers.AddRange(merger.GetComponentsInChildren<MeshRenderer>(true));
		for (int i = 0; i < _renderers.Count; i++)
		{
			MeshRenderer renderer = _renderers[i];
			if (renderer == null)
			{
				continue;
			}
			renderer.enabled = IsInView(camera, renderer.bounds);
		}
	}

	/// <summary>
	/// Whether any part of the box can be in view: false only when all its corners lie beyond
	/// the same edge of the viewport (or behind the camera).
	/// </summary>
	private static bool IsInView(Camera camera, Bounds bounds)
	{
		bool allLeft = true, allRight = true, allBelow = true, allAbove = true, allBehind = true;
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		for (int corner = 0; corner < 8; corner++)
		{
			Vector3 point = new Vector3(
				(corner & 1) == 0 ? min.x : max.x,
				(corner & 2) == 0 ? min.y : max.y,
				(corner & 4) == 0 ? min.z : max.z);
			Vector3 viewport = camera.WorldToViewportPoint(point);
			allLeft &= viewport.x < 0f;
			allRight &= viewport.x > 1f;
			allBelow &= viewport.y < 0f;
			allAbove &= viewport.y > 1f;
			allBehind &= viewport.z < 0f;
		}
		return !(allLeft || allRight || allBelow || allAbove || allBehind);
	}
}
