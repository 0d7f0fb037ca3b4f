/// <summary>
/// Kinds of franchise request. Saved as its number ("t").
/// </summary>
public enum FranchiseRequestType
{
	AcceptFranchiseMember = 0,
	AcceptFundFranchiseMember = 1,
	RejectFranchiseMember = 2,
	RemindFranchiseMember = 3,
	RemoveFranchiseMember = 4
}
