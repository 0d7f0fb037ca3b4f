using UnityEngine;

/// <summary>
/// Finds a world position for a sequence effect.
/// </summary>
public interface IPositionFinder
{
	Vector3 GetPosition();

	bool TryGetPosition(out Vector3 pos);

	bool ValidateFinder();
}
