using System;
using UnityEngine;

/// <summary>
/// A tab of the franchise HQ: the homepage, one franchise, or the "new franchise" tab. Views
/// shows the tab's kind and whether it is selected; a franchise tab's badge counts its members
/// waiting for an answer. A click calls Clicked with this cell's object as sender.
/// </summary>
public class FranchiseHQTabCell : MonoBehaviour
{
	[Flags]
	public enum View
	{
		Invalid = 0,
		HomepageSelected = (1 << 0),
		HomepageUnselected = (1 << 1),
		FranchiseSelected = (1 << 2),
		FranchiseUnselected = (1 << 3),
		NewFranchise = (1 << 4),
		NewFranchiseSelected = (1 << 5),
	}

	[SerializeField] protected UIDragScrollView _cellScrollView;
	[SerializeField] protected GameObject _badge;
	[SerializeField] protected UILabel _badgeLabel;
	[SerializeField] protected UILabel _nameLabel;

	[UIViewControllerEnumAttribute(typeof(FranchiseHQTabCell.View))]
	public UIViewController Views;

	public int Index { get; set; }

	private FranchiseDataModel _franchise;
	public FranchiseDataModel Franchise
	{
		get { return _franchise; }
		set
		{
			_franchise = value;
			if (_nameLabel != null)
			{
				_nameLabel.text = value != null ? (value.Name ?? string.Empty) : string.Empty;
			}
			UpdateBadge();
		}
	}

	public UIScrollView ScrollView
	{
		get { return _cellScrollView != null ? _cellScrollView.scrollView : null; }
		set
		{
			if (_cellScrollView != null)
			{
				_cellScrollView.scrollView = value;
			}
		}
	}

	public EventHandler Clicked;

	public void UpdateBadge()
	{
		int pending = _franchise != null ? _franchise.GetNumPendingMembers() : 0;
		if (_badge != null)
		{
			_badge.SetActive(pending > 0);
		}
		if (_badgeLabel != null)
		{
			_badgeLabel.text = pending.ToString();
		}
	}

	private void OnClick()
	{
		if (Clicked != null)
		{
			Clicked(gameObject, EventArgs.Empty);
		}
	}
}
