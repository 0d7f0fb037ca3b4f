/*
 * Handles touches on an attraction building. A tap first tries to harvest a finished production
 * order and shows an out-of-space message if the inventory is full; with nothing finished, it
 * opens the attraction dialog instead. Start must run before any touch to cache the building.
 */
using UnityEngine;
using Lorvoza;
using Lorvoza.UI;
using Lorvoza.UI.Hud;
using Lorvoza.UI.Strings;
using Lorvoza.Ngui;
using Lorvoza.Data;
using Lorvoza.Engine;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

public class AttractionController : SVTouchBehavior
{
	/// <summary>
	/// Set in Start and read on every tap, so it must exist on the same object.
	/// </summary>
	private ProductionLootDeckBuilding _attraction = null;
	
	public AttractionController() {}
	
	// Use this for initialization
	public void Start ()
	{
		_attraction = this.gameObject.GetComponent<ProductionLootDeckBuilding>();
		Animation anim = GetComponent<Animation>();
		if (anim != null)
			anim.Sample();
	}
	
	public override bool OnTouch(SVGestureEvent gesture)
	{
		bool result = false;
		
		// Other gestures return false and stay unhandled.
		if (gesture is SVTapEvent)
		{
			ProductionOrderErrorType error = ProductionOrderErrorType.NO_ERROR;
			List<ProductionBuildingOrder> completedOrders = _attraction.GetCompletedOrders();
			// Each tap harvests only the first completed order, so three finished orders take
			// three taps.
			if (completedOrders.Count > 0)
			{
				_attraction.HarvestCompletedOrder (completedOrders[0], out error);
				if (error == ProductionOrderErrorType.INVENTORY_FULL)
				{
					SVFlyOffTextManager.Instance.SpawnTextScreenCenter (
						Wellezo.Dravalin.ZLocalization.ZLoc.T2("Dialogs", "InventoryFull_" + _attraction.Data.groupName, new object[0]),  // "Out of Space!",
						3.5f, Color.white, false, true, false, 0.1f
						);
				}
				else if (error != ProductionOrderErrorType.NO_ERROR)
				{
					Debug.LogError ("unexpected error harvesting order");
				}
				// The tap counts as handled even when the harvest reported an error.
				result = true;
			}
			else
			{
				result = SpawnAttractionUI ();
			}
		}
		
		return result;
	}
	
	public bool SpawnAttractionUI()
	{
		//Click on the attraction to spawn the UI.
		AttractionDialog.OpenAttractionDialog (_attraction);
		return true;
	}

}
