using UnityEngine;

/// <summary>
/// Finds a game object for a sequence effect.
/// </summary>
public interface IGameObjectFinder
{
	bool TryGetTarget(out GameObject target);

	bool ValidateFinder();
}
