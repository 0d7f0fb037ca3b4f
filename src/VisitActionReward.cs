using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// VisitAction that adds a reward guitar pick to a building
/// </summary>
public class VisitActionReward : VisitActionBuilding
{	
	private const string ActionPickName = "visitAction";
	private ProtoItemAmount _itemAmount;
		
	private void Awake()
	{
		PickName = ActionPickName;
		
		// Displayed reward is doubled if the neighbor is a new Nabor
		SVDataScript buildingData = GetComponent<SVDataScript>();
		if (buildingData != null)
		{
			// New neighbors give double, e.g. a heart drop of 5 becomes 10.
			int newNaborMultiplier = (SVVisitModeManager.VisitModePlayerIsNew) ? 2 : 1;
			
			// Civic buildings are checked first, so a civic building never falls through to the
			// business or farm rewards.
			if ((bool)GetComponent<CivicArchetype>())
			{
				// Houses and towers drop hearts
				IconName = UIPrefabHelper.HeartsIconName;
				_itemAmount = new ProtoItemAmount("Hearts", newNaborMultiplier * NeighborVisitManager.VisitActionHeartsDrop);
			}
			else if (buildingData.Data is ProtoBusiness)
			{
				// Business drop coins
				IconName = UIPrefabHelper.CoinIconName;
				_itemAmount = new ProtoItemAmount(InventoryHelper.COINS_ITEM_NAME, newNaborMultiplier * NeighborVisitManager.VisitActionCoinsDrop);
			}
			else if (buildingData.Data is ProtoIndustry && (buildingData.Data as ProtoIndustry).isFarm)
			{
				// Farms drop goods
				IconName = UIPrefabHelper.GoodsIconName;
				_itemAmount = new ProtoItemAmount(InventoryHelper.GOODS_ITEM_NAME, newNaborMultiplier * NeighborVisitManager.VisitActionGoodsDrop);
			}
		}
	}
	
	protected override void PerformAction()
	{
		if (SVVisitModeManager.VisitMode)
		{
			// Check to see if we have a good internet connection
			if (!SocialManager.FastConnectivityCheck())
			{
				SVGenericDialog.OpenLocalized("NeighborBar_LoginError_Generic", "NeighborBar_LoginError_Body", "OK", null, null);
				return;
			}
			
			// We need to check first to see if we can even tap before calling the server
			int numTapsRemaining = NeighborVisitManager.Instance.GetNumVisitTapsRemaining(VisitState.Instance.TargetPlayerID);
			
			// We just return silently here because we shouldn't be able to get here (visit tap buildings get disabled once we run out of taps)
			if (numTapsRemaining > 0)
			{
				// First check the inventory
				if (_itemAmount != null && !InventoryHelper.CanAddItem(_itemAmount, true))
				{
					// Converts the building's world position into HUD space so the fly-off text
					// appears over it.
					Vector3 screenPos = Camera.main.WorldToViewportPoint(transform.position);
					screenPos = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(screenPos);
					// Puts the text at the HUD camera's far clip plane.
					screenPos.z = SVUIManager.Instance.HudCamera.farClipPlane;
					string text = "InventoryFull_Goods".T2("Dialogs");
					
					SVFlyOffTextManager.Instance.SpawnText(text, screenPos, 3.5f, Color.white, false, true, false, 0.1f);
				}
				else if (FriendAppendBlobManager.Instance != null && _itemAmount != null)
				{
					// Reward is granted, the tap recorded, the pick hidden and a tap used, in that
					// order.
					InventoryHelper.AddItem(_itemAmount, "VisitActionTap", HudResourceUpdateActionType.Doober, "s", gameObject);
					NeighborVisitManager.Instance.AddVisitTap(VisitState.Instance.TargetPlayerID, BuildingId, _itemAmount);
					ShowGuitarPick(false);
					VisitState.Instance.UseVisitActionTap();
				}
			}
		}
	}
}
