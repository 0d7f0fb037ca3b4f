using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the business to found a franchise with: one row per business entity of the city
/// (children "Name", "Cost", "Franchised", "SelectButton" of the row prefab), with the price of
/// franchising its kind of business. A business that already has a franchise cannot be picked.
/// Picking one goes on to naming the franchise.
/// </summary>
public class FranchisePurchaseDialog : CityUIDialog
{
	[SerializeField] protected GameObject _entityRowPrefab;
	[SerializeField] protected UIGrid _grid;
	[SerializeField] protected UIScrollView _scrollView;
	[SerializeField] protected GameObject _emptyContent;
	[SerializeField] protected SVButtonCallDelegate _closeButton;

	private string[] _entityIds = new string[0];
	private readonly List<GameObject> _rows = new List<GameObject>();

	/// <summary>The business entities offered; setting them redraws the list.</summary>
	public string[] EntityIds
	{
		get { return _entityIds; }
		set
		{
			_entityIds = value ?? new string[0];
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
				Destroy(row);
			}
		}
		_rows.Clear();
		if (_entityRowPrefab != null)
		{
			GameObject parent = _grid != null ? _grid.gameObject : gameObject;
			foreach (string entityId in _entityIds)
			{
				string protoId;
				if (!FranchiseHelper.IsEntityIdValidToFranchise(entityId, out protoId))
				{
					continue;
				}
				GameObject row = NGUITools.AddChild(parent, _entityRowPrefab);
				row.name = "Entity_" + entityId;
				FillRow(row, entityId, protoId);
				_rows.Add(row);
			}
		}
		if (_emptyContent != null)
		{
			_emptyContent.SetActive(_rows.Count == 0);
		}
		if (_grid != null)
		{
			_grid.Reposition();
		}
		if (_scrollView != null)
		{
			_scrollView.ResetPosition();
		}
	}

	private void FillRow(GameObject row, string entityId, string protoId)
	{
		ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(protoId);
		UIHelper.SetChildLabel(row, "Name", business != null ? business.GetItemName() : protoId);
		ProtoItemAmount[] costs = FranchiseHelper.GetPurchaseCostForFranchise(protoId);
		UIHelper.SetChildLabel(row, "Cost", costs != null && costs.Length > 0 && costs[0] != null ? costs[0].amount.ToString() : string.Empty);

		bool franchised = FranchiseDataManager.Instance.GetPlayerFranchiseByEntityId(entityId) != null;
		GameObject franchisedMark = UIHelper.FindInChildren(row, "Franchised");
		if (franchisedMark != null)
		{
			franchisedMark.SetActive(franchised);
		}
		SVButtonCallDelegate select = UIHelper.FindInChildren<SVButtonCallDelegate>(row, "SelectButton");
		if (select != null)
		{
			select.gameObject.SetActive(!franchised);
			select.Clicked += delegate(object sender, EventArgs e)
			{
				if (FranchiseHelper.OpenFranchiseNamingDialog(entityId, false))
				{
					CloseDialog(false, false);
				}
			};
		}
	}
}
