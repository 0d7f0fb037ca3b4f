/*
 * Works out how much of _item the building hands out and, for the Doober update type, spawns a
 * doober with that amount and optional fly-off text. The amount adds the data's granted resources
 * and its investment rewards. When the building does not grant to cap, the previous data's grants
 * are subtracted. Buildings placed from storage give no Xp here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Construction stage to alert the HUD that some resources are being added to reserves. </summary>
public class ResourceUpdateConstructionStage : ConstructionStage
{
	[SerializeField, ProtoIdReference(typeof(ProtoItem))] protected string _item;
	[SerializeField] protected HudResourceUpdateActionType _updateType;
	[SerializeField] protected bool _showFlyoffText;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		if (constructableBuilding.PlacedFromStorage && _item == "Xp")
		{
			Finish();
			return;
		}

		ProtoItemAmount item = new ProtoItemAmount( _item, 0 );
		ProtoData data = constructableBuilding.Data;

		IProtoResourceGranter granter = data as IProtoResourceGranter;
		if (granter != null)
		{
			item.amount += granter.grantedResources.GetItemCount( _item );
			// if the building can't exceed the max, check the from data, and remove those resources
			if (item.amount > 0 && !granter.grantToCap)
			{
				if (!string.IsNullOrEmpty(constructableBuilding.FromData))
				{
					IProtoResourceGranter fromGranter = SVProtoDatabase.GetDataByTypeAndId<IProtoResourceGranter>(constructableBuilding.FromData);
					// For example, going from data that grants 5 to data that grants 8 leaves 3,
					// so only the difference is counted.
					item.amount -= fromGranter.grantedResources.GetItemCount(_item);
				}
			}
		}

		IProtoBuildable buildable = data as IProtoBuildable;
		if (buildable != null)
		{
			ProtoInvestment investmentData = buildable.investmentData;
			item.amount += investmentData.rewards.GetItemCount( _item );
		}

		// A zero or negative total logs an error and spawns nothing, and the stage still finishes.
		if (item.amount > 0)
		{
			if ( _updateType == HudResourceUpdateActionType.Doober )
			{
				string text = InventoryHelper.ShowFlyOffText( _showFlyoffText );
				InventoryHelper.SpawnDoober( item, new object[] { text, constructableBuilding.gameObject } );
			}
		}
		else
		{
			Debug.LogError( "Construction Error -- Couldn't find " + _item + " in buildable or granted resources for " + constructableBuilding.gameObject.name + " !" );
		}

		Finish();
	}
}
