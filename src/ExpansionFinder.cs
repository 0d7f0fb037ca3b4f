using UnityEngine;

/// <summary>
/// Finds a land expansion for a sequence effect: the one at the given expansion coordinates,
/// or, with firstPurchasable, the first that can be bought now.
/// </summary>
public class ExpansionFinder : TargetFinder
{
	[SerializeField] protected int _expansionX;
	[SerializeField] protected int _expansionZ;
	[SerializeField] protected bool _firstPurchasable;

	public ExpansionEntity GetExpansion()
	{
		LandExpansionManager expansions = LandExpansionManager.Instance;
		if (expansions == null)
		{
			return null;
		}
		if (_firstPurchasable)
		{
			System.Collections.Generic.List<ExpansionEntity> purchasable = expansions.GetPurchasableExpansionEntities();
			return purchasable != null && purchasable.Count > 0 ? purchasable[0] : null;
		}
		return expansions.GetExpansionEntity(_expansionX, _expansionZ);
	}
}
