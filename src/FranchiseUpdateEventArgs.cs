/*
 * Event data naming a player and franchise ids, flagging the current player.
 */
using System;
using System.Collections.Generic;

public class FranchiseUpdateEventArgs : EventArgs
{
	public string PlayerId;
	public List<string> FranchiseIds;
	public bool IsThisPlayer { get { return PlayerId == SVGameManager.PlayerIDString; } }
}
