using UnityEngine;

/// <summary>
/// Where a doober (a collected resource flying to the HUD) starts: a world position, or a
/// viewport position for one that starts on the screen, plus an offset added to the start.
/// </summary>
public class SVDooberPath
{
	public DooberPathType PathType { get; private set; }
	public Vector3 Start { get; private set; }
	public Vector3 Offset { get; private set; }

	public SVDooberPath(Vector3 worldStart) : this(DooberPathType.WORLD_TO_HUD, worldStart, Vector3.zero)
	{
	}

	public SVDooberPath(DooberPathType pathType, Vector3 start) : this(pathType, start, Vector3.zero)
	{
	}

	public SVDooberPath(DooberPathType pathType, Vector3 start, Vector3 offset)
	{
		PathType = pathType;
		Start = start;
		Offset = offset;
	}

	/// <summary>
	/// The viewport position the doober starts from.
	/// </summary>
	public Vector3 GetViewportStart()
	{
		Vector3 start = Start + Offset;
		if (PathType == DooberPathType.WORLD_TO_HUD)
		{
			return Camera.main != null ? Camera.main.WorldToViewportPoint(start) : new Vector3(0.5f, 0.5f, 0f);
		}
		return start;
	}

	/// <summary>
	/// Doobers leave a building from its position.
	/// </summary>
	public static Vector3 GetDooberPathStart(GameObject source)
	{
		return source != null ? source.transform.position : Vector3.zero;
	}
}
