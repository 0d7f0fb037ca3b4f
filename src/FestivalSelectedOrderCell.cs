/*
 * Shows the selected festival order. Init picks a view state from the order, the festival state
 * and visit mode. The ViewChanged handler attached in Awake then rebuilds the cost display and
 * reward grid from Order. It also records each reward cell's viewport position, keyed by item id.
 * Awake must run before Init so that the dictionary exists and the handler is attached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FestivalSelectedOrderCell : MonoBehaviour
{
	[SerializeField]
	protected GenericCostDisplay _costDisplay;
	[SerializeField]
	protected UIGrid _orderRewardGrid;
	[SerializeField]
	protected GameObject _rewardCellPrefab;

	public FestivalOrder Order { get; private set; }
	public Dictionary<string, Vector3> OrderRewardLocations { get; private set; }

	[UIViewControllerEnum(typeof(SelectedCellState))]
	public UIViewController Views;
	
	/// <summary>
	/// Each value is a distinct bit flag and is passed to Views.SetView as an int; for example,
	/// SelectedDonor is 4.
	/// </summary>
	private enum SelectedCellState
	{
		Unselected = 1 << 0,
		SelectedPlayer = 1 << 1,
		SelectedDonor = 1 << 2,
		Completed = 1 << 3
	}

	private void Awake ()
	{
		OrderRewardLocations = new Dictionary<string, Vector3>();
		Views.ViewChanged += OnViewChanged;
	}

	public void Init ( FestivalOrder order, Festival festival )
	{
		Order = order;
		SelectedCellState state = SelectedCellState.SelectedPlayer;
		if (order == null)
		{
			// With no order, a completed festival shows Completed and any other festival state
			// shows Unselected.
			if (festival.State == FestivalState.Complete)
			{
				state = SelectedCellState.Completed;
			}
			else
			{
				state = SelectedCellState.Unselected;
			}
		}
		else
		{
			// With an order, visit mode shows the donor view instead of the player view.
			if ( SVVisitModeManager.VisitMode )
			{
				state = SelectedCellState.SelectedDonor;
			}
			else
			{
				state = SelectedCellState.SelectedPlayer;
			}
		}
	
		Views.SetView((int) state);
	}

	private void OnViewChanged ( object sender, EventArgs e )
	{
		if ( _costDisplay != null && Order != null )
		{
			_costDisplay.InitWithCostWithoutSpecialistCheck(Order.stack, false, false, false);
		}

		if ( _orderRewardGrid != null )
		{
			// Destroy is deferred to the end of the frame, so the children are also detached here;
			// otherwise Reposition would still lay out the old cells.
			foreach ( Transform child in _orderRewardGrid.gameObject.transform )
			{
				Destroy( child.gameObject );
			}
			_orderRewardGrid.gameObject.transform.DetachChildren();
		
			if ( Order != null )
			{
				foreach ( ProtoItemAmount item in Order.rewards )
				{
					GameObject go = NGUITools.AddChild( _orderRewardGrid.gameObject, _rewardCellPrefab );
					_orderRewardGrid.AddChild( go.transform );
				
					FestivalRewardCell cell = go.GetComponent<FestivalRewardCell>();
					cell.Init( item );

					// Keyed by item id, so if an item appears twice in the rewards, only the last
					// cell's position is kept.
					OrderRewardLocations[item.item] = UICamera.mainCamera.WorldToViewportPoint(go.transform.position);
				}
			}

			// This also runs with no order and lays out an empty grid.
			_orderRewardGrid.Reposition();
		}
	}
} 
