using UnityEngine;

/// <summary>
/// Camera helpers.
/// </summary>
public static class SVCameraUtil
{
	/// <summary>
	/// True when the world position is in front of the camera and inside its view scaled about the
	/// centre by viewportScale: 1 is exactly the screen, 1.2 reaches 10% past each edge.
	/// </summary>
	public static bool IsInView(Camera camera, Vector3 worldPosition, float viewportScale)
	{
		if (camera == null)
		{
			return false;
		}
		Vector3 viewport = camera.WorldToViewportPoint(worldPosition);
		float halfExtent = viewportScale * 0.5f;
		return viewport.z > 0f
			&& Mathf.Abs(viewport.x - 0.5f) <= halfExtent
			&& Mathf.Abs(viewport.y - 0.5f) <= halfExtent;
	}
}
