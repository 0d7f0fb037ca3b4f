using UnityEngine;

/// <summary>
/// What the city camera keeps to: the board's edges, from the first tile's low corner to the last
/// tile's far corner, and the open dialogs it may not move under.
/// </summary>
public partial class CityCameraController
{
	partial void IsAnyDialogOpen(ref bool open)
	{
		open = SVUIManager.Instance != null && SVUIManager.Instance.AnyOpenDialogs();
	}

	partial void ClampToWorldEdges(ref Vector3 point)
	{
		float minX = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_X);
		float maxX = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_X + 1);
		float minZ = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_Y);
		float maxZ = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_Y + 1);
		point.x = Mathf.Clamp(point.x, Mathf.Min(minX, maxX), Mathf.Max(minX, maxX));
		point.z = Mathf.Clamp(point.z, Mathf.Min(minZ, maxZ), Mathf.Max(minZ, maxZ));
	}
}
