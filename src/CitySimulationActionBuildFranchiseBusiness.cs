using UnityEngine;

/// <summary>
/// Builds a franchise business on an empty franchise lot: the lot takes the business of the
/// first franchise of the player's that it is a member of.
/// </summary>
public class CitySimulationActionBuildFranchiseBusiness : CitySimulationAction
{
	private readonly GameObject _lot;

	public CitySimulationActionBuildFranchiseBusiness(GameObject lot)
	{
		actionType = ActionType.BuildFranchiseBusiness;
		_lot = lot;
		canAfford = true;
	}

	public override bool Execute()
	{
		if (_lot == null)
		{
			return false;
		}
		FranchiseEmptyLot emptyLot = _lot.GetComponent<FranchiseEmptyLot>();
		if (emptyLot == null || FranchiseDataManager.Instance == null)
		{
			return false;
		}
		string franchiseId = null;
		System.Collections.Generic.List<string> ids = FranchiseDataManager.Instance.GetFranchiseIdsForPlayerId(SVGameManager.PlayerIDString);
		if (ids != null)
		{
			for (int i = 0; i < ids.Count && franchiseId == null; i++)
			{
				if (FranchiseDataManager.Instance.IsPlayerMemberOfFranchise(ids[i]))
				{
					franchiseId = ids[i];
				}
			}
		}
		if (franchiseId == null)
		{
			return false;
		}
		emptyLot.PlaceFranchiseInLot(franchiseId);
		// The lot is replaced by the business when the placement worked.
		return _lot == null || !_lot.activeInHierarchy;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, _lot != null ? _lot.name : "none");
	}
}
