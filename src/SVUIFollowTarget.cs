using UnityEngine;

/// <summary>
/// Keeps a UI element over a world object: every frame it puts its transform where the target
/// (plus WorldOffset, in the target's space) shows on screen, in the space of the UI camera, then
/// adds UIOffset (UI units). With culling on, Visible says whether that point is on screen.
/// </summary>
public class SVUIFollowTarget : MonoBehaviour
{
	public Transform Target;
	public Vector3 WorldOffset;
	public Vector3 UIOffset;
	public bool ScaleOnZoom = true;
	public bool CullingEnabled;

	/// <summary>
	/// Whether the followed point was inside the screen at the last update.
	/// </summary>
	public bool Visible { get; private set; }

	private void LateUpdate()
	{
		ForceUpdate();
	}

	/// <summary>
	/// Moves to the target's screen position now.
	/// </summary>
	public void ForceUpdate()
	{
		if (Target == null)
		{
			return;
		}
		Camera worldCamera = Camera.main;
		SVUIManager ui = SVUIManager.Instance;
		if (worldCamera == null || ui == null || ui.HudCamera == null)
		{
			return;
		}
		Vector3 worldPoint = Target.position + Target.rotation * WorldOffset;
		Vector3 viewport = worldCamera.WorldToViewportPoint(worldPoint);
		Visible = viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
		Vector3 uiPoint = ui.HudCamera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 0f));
		Vector3 position = transform.parent != null ? transform.parent.InverseTransformPoint(uiPoint) : uiPoint;
		position += UIOffset;
		position.z = 0f;
		transform.localPosition = position;
	}
}
