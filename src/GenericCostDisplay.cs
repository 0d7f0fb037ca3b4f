// ====================================================================================================
using UnityEngine;

using Wellezo.Core.Util;
// ====================================================================================================
public class GenericCostDisplay : MonoBehaviour
{

	[SerializeField] protected UIWidget _displayWidget;
	[SerializeField] protected UISprite _icon;
	[SerializeField] protected UILabel _nameLabel;
	[SerializeField] protected UILabel _costLabel;
	public SimpleTextTooltipSpawner _toolTipSpawner;
	public BuildingIconTextTooltipSpawner _buildingIconTooltipSpawner;
	public System.Action reopenAction;
	[SerializeField] protected Color _defaultColor = Color.white;
	[SerializeField] protected Color _costUnmetColor = Color.red;

	/// If the user does not have enough of this resource to be able to meet this cost
	/// do I have this cost display the text in red, indicating that it is a cost that can not be met?
	private bool _willUseUnmetColor = true;

	public ProtoItemAmount Cost { get; private set; }
	public bool WillUseUnmetColor { get { return _willUseUnmetColor; } set { _willUseUnmetColor = value; } }
// ====================================================================================================

	public void SetContainerWidget(UIWidget widget, bool parent = true)
	{
		UIHelper.SetAnchors(_displayWidget, widget);
	}

	/// <summary>
	/// Clears the text only. The icon, colour and name label keep their values.
	/// </summary>
	public void HideCostLabel()
	{
		if (_costLabel != null)
		{
			_costLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Initializes the cost display with a specific cost
	/// Does NOT work for specialist support.
	/// </summary>
	/// <param name="cost">Cost.</param>
	/// <param name="showCostOnly">How much of the cost or how much currency is needed.</param>
	/// <param name="amountAsMissing">How much of the cost or how much currency you are missing.</param>
	/// <param name="showNameLabel">If set to <c>true</c> show name label.</param>
	public void InitWithCost(ProtoItemAmount cost, bool showCostOnly = true, bool amountAsMissing = false, bool showNameLabel = false)
	{
		if (cost == null)
		{
			Debug.LogError("InitWithCost null cost");
			return;
		}
		else
		{
			IInventory inventory = InventoryHelper.GetInventoryForItem(cost.item);
			if (inventory == null)
			{
				Debug.LogError("InitWithCost null inventory for " + (cost.item ?? "null"));
			}
			else
			{
				// Only items in the Specialists inventory keep the caller's showCostOnly. All
				// others show the bare amount.
				if (inventory.GetName() != "Specialists")
				{
					// if its not a specialist, fall back to book this as a cost only drop list display
					showCostOnly = true;
				}
			}
		}

		InitWithCostWithoutSpecialistCheck(cost, showCostOnly, amountAsMissing, showNameLabel);
	}

	public void InitWithCostWithoutSpecialistCheck(ProtoItemAmount cost, bool showCostOnly, bool amountAsMissing, bool showNameLabel)
	{
		// Cost is a new instance built from cost, not the caller's object.
		Cost = new ProtoItemAmount(cost);
		ProtoItem loadedData = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(Cost.item);
		if (loadedData != null)
		{
			UIHelper.SetIcon(_icon, loadedData.icon);
			int itemCount = InventoryHelper.GetItemCount(loadedData.id);

			if (_costLabel != null)
			{
				// amountAsMissing takes precedence, so a shortfall count never uses the unmet
				// colour. Otherwise, with the unmet colour on, holding 4 against a cost of 10
				// gives the unmet colour, and holding 10 or more gives the default.
				if (amountAsMissing)
				{	// do not color code the text, just show how much more you need to acquire
					_costLabel.color = _defaultColor;
				}
				else if (_willUseUnmetColor)
				{
					// if we are told to use unmet color coding, do it!
					_costLabel.color = itemCount < Cost.amount ? _costUnmetColor : _defaultColor;
				}
				else
				{	// just use the default color
					_costLabel.color = _defaultColor;
				}

				if (amountAsMissing)
				{
					int neededAmount = Cost.amount - itemCount;
					// Clamped so a surplus shows 0. A cost of 10 with 4 held shows 6, and with 12
					// held shows 0 rather than -2.
					neededAmount = Mathf.Max(neededAmount, 0);

					_costLabel.text = neededAmount.ToString();
				}
				else if (showCostOnly)
				{
					_costLabel.text = Cost.amount.ToString();
				}
				else
				{
					// Example text: "4/10" for 4 held against a cost of 10.
					_costLabel.text = itemCount.ToString() + "/" + Cost.amount.ToString();
				}
			}

			if (_nameLabel != null)
			{
				_nameLabel.text = showNameLabel ? loadedData.GetItemName() : string.Empty;
			}

			ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(cost.item);

			// For specialists the building-icon spawner takes priority. When no building id is
			// found for the item, neither spawner is set.
			if (null != item)
			{
				// special branches for handling this being a livestock item
				if ( null != _buildingIconTooltipSpawner && "Specialists" == item.targetInventory )
				{
					// this is the special version of this two-part icon system. We need to know about a building relevant to this specialist
					string buildingId = HarvestableBuilding.GetBuildingIdForItemDrop( cost.item );

					if ( null != buildingId )
					{
						// we know about a building, time to display it
						ProtoCraft entry = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>( buildingId );

						// The context is CRAFT_SPECIALIST only when the building id resolves to a
						// ProtoCraft entry. Otherwise it is RESOURCE_ITEM.
						if ( null != entry )
						{
							// we know this is a craft context with this specialist
							_buildingIconTooltipSpawner.SetItemIdAndContext( cost.item, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST );
						}
						else
						{
							// for now, default to this being a basic specialist info if we have nothing else to go on
							_buildingIconTooltipSpawner.SetItemIdAndContext( cost.item, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM );
						}

						_buildingIconTooltipSpawner.SetPrefabDisplay(buildingId);
					}
				}
				// if there is a tooltip setup and this isn't a basic item, set it to this item.
				else
				if (_toolTipSpawner != null && InventoryHelper.IsBasicItem(cost.item) == false)
				{
					// figure out the tooltip context
					SimpleTextTooltipSpawner.TooltipType tooltipType = SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM;
					// This is the same craft check as the building-icon branch: CRAFT_SPECIALIST
					// only for a specialist whose building resolves to a ProtoCraft.
					if (item.targetInventory == "Specialists")
					{
						string buildingId = HarvestableBuilding.GetBuildingIdForItemDrop(cost.item);
						if (buildingId != null)
						{
							ProtoCraft entry = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>(buildingId);
							if (entry != null)
							{
								tooltipType = SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST;
							}
						}
					}
                    _toolTipSpawner.SetItemIdAndContext(Cost.item, tooltipType);
				}
			}            
		}
	}
}
