using UnityEngine;

/// <summary>
/// Lets the franchise a business belongs to pay for its supplies. Once the franchise owner has
/// funded this member (its state is Funded), the business can be supplied for free; when it is
/// supplied, the member accepts that funding, which moves it back to Accepted (and raises its
/// mastery), so the next supply is paid again until the owner funds anew.
/// </summary>
public class FranchiseFundableBuilding : MonoBehaviour
{
	public Fundable fundableBuilding;

	private FranchiseMember _franchiseMember;

	public FranchiseMember FranchiseMember
	{
		get
		{
			if (_franchiseMember == null)
			{
				_franchiseMember = GetComponent<FranchiseMember>();
			}
			return _franchiseMember;
		}
	}

	/// <summary>
	/// The franchise owner has funded this member, and the funding is not used yet.
	/// </summary>
	public bool IsFranchiseFunded
	{
		get
		{
			FranchiseMember member = FranchiseMember;
			return member != null && member.IsFranchise && member.MemberData != null
				&& member.MemberData.State == FranchiseMemberState.Funded;
		}
	}

	/// <summary>
	/// The business needs supplies now and the franchise's funding can pay for them.
	/// </summary>
	public bool CanFranchiseFund()
	{
		return IsFranchiseFunded && fundableBuilding != null && fundableBuilding.CanFund();
	}

	void Awake()
	{
		FundableBuilding.OnFund += HandleFund;
	}

	void OnDestroy()
	{
		FundableBuilding.OnFund -= HandleFund;
	}

	private void HandleFund(FundableBuilding building)
	{
		if (building != null && building.gameObject == gameObject)
		{
			AcceptFranchiseFunding();
		}
	}

	/// <summary>
	/// The city simulation supplied the business: the franchise's funding is used up.
	/// </summary>
	public GameObject SimulationExecuteAction(int userData = 0)
	{
		AcceptFranchiseFunding();
		return null;
	}

	private void AcceptFranchiseFunding()
	{
		if (!IsFranchiseFunded || FranchiseDataManager.Instance == null)
		{
			return;
		}
		FranchiseDataManager.Instance.AcceptFundFranchiseMember(FranchiseMember.FranchiseId, SVGameManager.PlayerIDString, SVTime.CurrentTime);
	}
}
