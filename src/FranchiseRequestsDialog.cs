using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The franchise offers shown at an empty lot: one row per recommended franchise (children
/// "Name", "Business", "Owner", "AcceptButton", "DeclineButton" of the row prefab). Accepting
/// makes the player a member of that franchise and raises ListingEvent (accepted); declining
/// drops the row and raises ListingEvent (not accepted). The lot keeps Franchises up to date.
/// </summary>
public class FranchiseRequestsDialog : CityUIDialog
{
	[SerializeField] protected GameObject _listingRowPrefab;
	[SerializeField] protected UIGrid _grid;
	[SerializeField] protected UIScrollView _scrollView;
	[SerializeField] protected GameObject _emptyContent;
	[SerializeField] protected SVButtonCallDelegate _closeButton;

	public EventHandler<FranchiseRequestEventArgs> ListingEvent;

	private List<FranchiseIdAndPlayerId> _franchises = new List<FranchiseIdAndPlayerId>();
	private readonly HashSet<string> _declined = new HashSet<string>();
	private readonly List<GameObject> _rows = new List<GameObject>();

	/// <summary>The offers to show; setting them redraws the list.</summary>
	public List<FranchiseIdAndPlayerId> Franchises
	{
		get { return _franchises; }
		set
		{
			_franchises = value ?? new List<FranchiseIdAndPlayerId>();
			Render();
		}
	}

	protected override void DialogAwake()
	{
		base.DialogAwake();
		SVButtonCallDelegate.Hook(_closeButton, OnCloseClicked, true);
	}

	protected override void DialogDestroyed()
	{
		base.DialogDestroyed();
		SVButtonCallDelegate.Hook(_closeButton, OnCloseClicked, false);
	}

	private void OnCloseClicked(object sender, EventArgs e)
	{
		CloseDialog(true, false);
	}

	private void Render()
	{
		foreach (GameObject row in _rows)
		{
			if (row != null)
			{
				// Out of the grid at once: Destroy waits for the end of the frame, and the grid is laid
				// out again below.
				row.transform.parent = null;
				Destroy(row);
			}
		}
		_rows.Clear();

		int shown = 0;
		if (_listingRowPrefab != null)
		{
			GameObject parent = _grid != null ? _grid.gameObject : gameObject;
			foreach (FranchiseIdAndPlayerId listing in _franchises)
			{
				FranchiseDataModel franchise;
				if (listing == null || _declined.Contains(listing.Id)
					|| !FranchiseDataManager.Instance.TryGetFranchiseById(listing.Id, out franchise))
				{
					continue;
				}
				GameObject row = NGUITools.AddChild(parent, _listingRowPrefab);
				row.name = "Listing_" + listing.Id;
				FillRow(row, franchise);
				_rows.Add(row);
				shown++;
			}
		}
		if (_emptyContent != null)
		{
			_emptyContent.SetActive(shown == 0);
		}
		if (_grid != null)
		{
			_grid.Reposition();
		}
	}

	private void FillRow(GameObject row, FranchiseDataModel franchise)
	{
		UIHelper.SetChildLabel(row, "Name", franchise.Name);
		ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(franchise.ProtoId);
		UIHelper.SetChildLabel(row, "Business", business != null ? business.GetItemName() : franchise.ProtoId);
		Friend owner = SocialManager.Instance != null ? SocialManager.Instance.GetFriendByPID(franchise.PlayerId) : null;
		UIHelper.SetChildLabel(row, "Owner", owner != null ? owner.Name : string.Empty);
		SVButtonCallDelegate accept = UIHelper.FindInChildren<SVButtonCallDelegate>(row, "AcceptButton");
		if (accept != null)
		{
			accept.Clicked += delegate(object sender, EventArgs e) { Accept(franchise); };
		}
		SVButtonCallDelegate decline = UIHelper.FindInChildren<SVButtonCallDelegate>(row, "DeclineButton");
		if (decline != null)
		{
			decline.Clicked += delegate(object sender, EventArgs e) { Decline(franchise); };
		}
	}

	private void Accept(FranchiseDataModel franchise)
	{
		string playerId = SVGameManager.PlayerIDString;
		string listingId = franchise.IsAdvertisedToPlayer(playerId)
			? FranchiseHelper.GenerateListingId(franchise, franchise.PlayerId, playerId)
			: FranchiseHelper.GenerateListingId(franchise, franchise.PlayerId);
		if (!FranchiseDataManager.Instance.AcceptFranchiseMember(franchise.Id, playerId, listingId, SVTime.CurrentUnix()))
		{
			SVGenericMultifunctionDialog notice = SVGenericMultifunctionDialog.OpenLocalized("FranchiseRequests_Title", "FranchiseRequests_Unavailable", "OK");
			if (notice != null)
			{
				notice.DismissOnAnyButton = true;
			}
			Decline(franchise);
			return;
		}
		if (ListingEvent != null)
		{
			ListingEvent(this, new FranchiseRequestEventArgs(franchise, true));
		}
	}

	private void Decline(FranchiseDataModel franchise)
	{
		_declined.Add(franchise.Id);
		Render();
		if (ListingEvent != null)
		{
			ListingEvent(this, new FranchiseRequestEventArgs(franchise, false));
		}
	}
}
