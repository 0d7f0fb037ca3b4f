using UnityEngine;

/// <summary>
/// The footprint shown under an entity being placed. UpdateFootprint shows it for a footprint of
/// the given size centred on the given board position and tests those tiles: IsObstructed is true
/// when any of them is taken or off the board. forcedPlacementPosition, when set, is the only spot
/// a guided placement may confirm.
/// </summary>
public class EntityFootprint : MonoBehaviour
{
	public Vector3? forcedPlacementPosition;

	private bool _isObstructed;

	public bool IsObstructed
	{
		get { return _isObstructed; }
	}

	public void UpdateFootprint(Vector3 position, int sizeX, int sizeZ)
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		_isObstructed = SVObstructionManager.Instance == null || SVObstructionManager.Instance.IsObstructed(position, sizeX, sizeZ);
	}
}
