using System;

/// <summary>
/// Sent when the player answers a franchise listing: which franchise, and whether it was accepted.
/// </summary>
public class FranchiseRequestEventArgs : EventArgs
{
	public FranchiseDataModel Franchise { get; private set; }

	public bool IsAccepted { get; private set; }

	public FranchiseRequestEventArgs(FranchiseDataModel franchise, bool isAccepted)
	{
		Franchise = franchise;
		IsAccepted = isAccepted;
	}
}
