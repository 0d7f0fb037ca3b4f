using UnityEngine;

/// <summary>
/// Game-level notifications hub: touches on entities and the gameboard, the market and social
/// panels, full inventories, harvestable state and the end of the first-time flow. Each event is
/// raised through its Raise method; a Raise with no subscribers does nothing.
/// </summary>
public static class SVGameNotifications
{
	public delegate void TouchedEntityHandler(SVGestureEvent gesture, GameObject swallowedBy);
	public delegate void TouchedGameboardHandler(SVGestureEvent gesture);
	public delegate void SocialAddHandler(string itemId, IProtoSocialInfo addableInfo, string category, bool wasOnTap);
	public delegate void SocialOpenHandler(string categoryId, int itemCount);
	public delegate void MarketCardHandler(MarketCard card);
	public delegate void NotificationHandler();
	public delegate void InventoryFullHandler(string inventoryName, string itemName);
	public delegate void HarvestableStateHandler(HarvestableBuilding building);

	/// <summary>An entity took a touch; swallowedBy is the object that handled it.</summary>
	public static event TouchedEntityHandler TouchedEntity;

	/// <summary>A touch landed on the gameboard rather than an entity.</summary>
	public static event TouchedGameboardHandler TouchedGameboard;

	public static event SocialAddHandler SocialAdd;
	public static event SocialOpenHandler SocialOpen;

	public static event MarketCardHandler MarketCardAdded;
	public static event NotificationHandler MarketClose;

	public static event NotificationHandler FTUEComplete;

	/// <summary>An item could not be added because its inventory is full.</summary>
	public static event InventoryFullHandler InventoryFull;

	/// <summary>A harvestable building's state changed.</summary>
	public static event HarvestableStateHandler HarvestableState;

	public static void RaiseTouchedEntity(SVGestureEvent gesture, GameObject swallowedBy)
	{
		TouchedEntityHandler handler = TouchedEntity;
		if (handler != null)
		{
			handler(gesture, swallowedBy);
		}
	}

	public static void RaiseTouchedGameboard(SVGestureEvent gesture)
	{
		TouchedGameboardHandler handler = TouchedGameboard;
		if (handler != null)
		{
			handler(gesture);
		}
	}

	public static void RaiseSocialAdd(string itemId, IProtoSocialInfo addableInfo, string category, bool wasOnTap)
	{
		SocialAddHandler handler = SocialAdd;
		if (handler != null)
		{
			handler(itemId, addableInfo, category, wasOnTap);
		}
	}

	public static void RaiseSocialOpen(string categoryId, int itemCount)
	{
		SocialOpenHandler handler = SocialOpen;
		if (handler != null)
		{
			handler(categoryId, itemCount);
		}
	}

	public static void RaiseMarketCardAdded(MarketCard card)
	{
		MarketCardHandler handler = MarketCardAdded;
		if (handler != null)
		{
			handler(card);
		}
	}

	public static void RaiseMarketClose()
	{
		NotificationHandler handler = MarketClose;
		if (handler != null)
		{
			handler();
		}
	}

	public static void RaiseFTUEComplete()
	{
		NotificationHandler handler = FTUEComplete;
		if (handler != null)
		{
			handler();
		}
	}

	public static void RaiseInventoryFull(string inventoryName, string itemName)
	{
		InventoryFullHandler handler = InventoryFull;
		if (handler != null)
		{
			handler(inventoryName, itemName);
		}
	}

	public static void RaiseHarvestableState(HarvestableBuilding building)
	{
		HarvestableStateHandler handler = HarvestableState;
		if (handler != null)
		{
			handler(building);
		}
	}
}
