/// <summary>
/// Where a franchise member stands. Saved as its number ("state"); 0 restores as Invalid.
/// </summary>
public enum FranchiseMemberState
{
	Invalid = 0,
	Pending = 1,
	Accepted = 2,
	Funded = 3
}
