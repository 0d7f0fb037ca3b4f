using UnityEngine;

/// <summary>
/// Keeps a building shut while the land it stands on is not fully opened: IsLocked is true
/// while any land expansion under its footprint is not complete.
/// </summary>
public class FeatureLockByExpansion : MonoBehaviour
{
	public bool IsLocked()
	{
		LandExpansionManager expansions = LandExpansionManager.Instance;
		if (expansions == null)
		{
			return false;
		}
		foreach (ExpansionEntity expansion in expansions.CoveredLandExpansions(gameObject))
		{
			if (expansion == null || !expansion.Complete)
			{
				return true;
			}
		}
		return false;
	}
}
