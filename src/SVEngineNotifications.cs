/*
 * Static event hub. Code that makes a change calls the matching Raise method, which invokes the
 * handlers subscribed to that event synchronously, in subscription order, on the caller's thread.
 * The events are static, so a subscription lasts until the subscriber removes it. Each Raise
 * copies the event into a local variable or a parameter before testing it for null, so the test
 * and the call see the same handler list.
 */
using UnityEngine;

/// <summary>
/// Engine-level notifications hub. Each event is raised through its Raise method by the part that
/// owns the change (inventories, placement, dialogs, the game load, saves, sounds); listeners
/// subscribe to the static events. A Raise with no subscribers does nothing.
/// </summary>
public static class SVEngineNotifications
{
	public delegate void ResourceChangedHandler(string inventoryName, string itemName, int amount, int delta, string reason);
	public delegate void EntityHandler(GameObject entity);
	public delegate void EntityMoveHandler(GameObject movedItem, Vector3 oldPosition);
	public delegate void EntityResultHandler(GameObject entity, bool result);
	public delegate void EntityPinHandler(GameObject entity, string pin);
	public delegate void DialogHandler(string dialogId);
	public delegate void GameLoadHandler();
	public delegate void FriendsDataHandler(bool error);
	public delegate void SoundHandler(string soundId);
	public delegate void Sound3DHandler(string soundId, GameObject source);
	/// <summary>
	/// animationName is an int passed to listeners unchanged. It is not a string name.
	/// </summary>
	public delegate void VertexAnimationHandler(GameObject animated, int animationName);
	public delegate void OutOfResourcesHandler(string reason);
	/// <summary>
	/// resetCallback is handed to listeners unchanged. This class never calls it itself.
	/// </summary>
	public delegate void NeedMorePremiumCurrencyHandler(string reason, string itemId, HCRemoveCancelHandler resetCallback);

	/// <summary>An inventory item changed: its new amount and the change.</summary>
	public static event ResourceChangedHandler ResourceChanged;

	/// <summary>An entity was moved into another world cell.</summary>
	public static event EntityMoveHandler EntityMoveIntoNewCell;

	/// <summary>A street tile entity is about to be deleted.</summary>
	public static event EntityHandler DeletingStreetTile;

	public static event EntityHandler PlacementStarted;
	public static event EntityHandler PlacementRotated;

	/// <summary>Placement began to finish; result tells whether it was confirmed.</summary>
	public static event EntityResultHandler PlacementDoneStarted;

	/// <summary>Placement finished; result tells whether it was confirmed.</summary>
	public static event EntityResultHandler PlacementDone;

	public static event EntityHandler EntityBeforeSave;
	public static event EntityHandler EntityDidSave;
	public static event EntityPinHandler EntityDidLoadWithPin;

	public static event DialogHandler UIOpenDialog;
	public static event DialogHandler UICloseDialog;

	/// <summary>
	/// Both load events take no arguments. Each fires once for each call of its Raise method.
	/// </summary>
	public static event GameLoadHandler GameWillLoad;
	public static event GameLoadHandler GameDidLoad;

	public static event FriendsDataHandler FriendsDataUpdated;

	public static event SoundHandler Sound;
	public static event Sound3DHandler Sound3D;
	public static event VertexAnimationHandler VertexAnimationPlay;
	public static event OutOfResourcesHandler OutOfResourcesDialogOpened;
	public static event NeedMorePremiumCurrencyHandler NeedMorePremiumCurrency;

	public static void RaiseResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		// Copying to a local means that a handler unsubscribing on another thread between the
		// check and the call cannot leave a null delegate to invoke.
		ResourceChangedHandler handler = ResourceChanged;
		if (handler != null)
		{
			// If one handler throws, the remaining handlers are not called and the exception
			// reaches the caller of this Raise method.
			handler(inventoryName, itemName, amount, delta, reason);
		}
	}

	public static void RaiseEntityMoveIntoNewCell(GameObject movedItem, Vector3 oldPosition)
	{
		EntityMoveHandler handler = EntityMoveIntoNewCell;
		if (handler != null)
		{
			handler(movedItem, oldPosition);
		}
	}

	public static void RaiseDeletingStreetTile(GameObject streetEntity)
	{
		// Passing the event as an argument takes the same snapshot that a local copy would.
		RaiseEntity(DeletingStreetTile, streetEntity);
	}

	public static void RaisePlacementStarted(GameObject movedItem)
	{
		RaiseEntity(PlacementStarted, movedItem);
	}

	public static void RaisePlacementRotated(GameObject movedItem)
	{
		RaiseEntity(PlacementRotated, movedItem);
	}

	public static void RaisePlacementDoneStarted(GameObject movedItem, bool result)
	{
		EntityResultHandler handler = PlacementDoneStarted;
		if (handler != null)
		{
			handler(movedItem, result);
		}
	}

	public static void RaisePlacementDone(GameObject movedItem, bool result)
	{
		EntityResultHandler handler = PlacementDone;
		if (handler != null)
		{
			handler(movedItem, result);
		}
	}

	public static void RaiseEntityBeforeSave(GameObject entity)
	{
		RaiseEntity(EntityBeforeSave, entity);
	}

	public static void RaiseEntityDidSave(GameObject entity)
	{
		RaiseEntity(EntityDidSave, entity);
	}

	public static void RaiseEntityDidLoadWithPin(GameObject entity, string pin)
	{
		EntityPinHandler handler = EntityDidLoadWithPin;
		if (handler != null)
		{
			handler(entity, pin);
		}
	}

	public static void RaiseUIOpenDialog(string dialogId)
	{
		RaiseDialog(UIOpenDialog, dialogId);
	}

	public static void RaiseUICloseDialog(string dialogId)
	{
		RaiseDialog(UICloseDialog, dialogId);
	}

	public static void RaiseGameWillLoad()
	{
		GameLoadHandler handler = GameWillLoad;
		if (handler != null)
		{
			handler();
		}
	}

	public static void RaiseGameDidLoad()
	{
		GameLoadHandler handler = GameDidLoad;
		if (handler != null)
		{
			handler();
		}
	}

	public static void RaiseFriendsDataUpdated(bool error)
	{
		FriendsDataHandler handler = FriendsDataUpdated;
		if (handler != null)
		{
			handler(error);
		}
	}

	/// <summary>Asks for a 2D (UI) sound by its sound id.</summary>
	public static void RaiseSound(string soundId)
	{
		SoundHandler handler = Sound;
		if (handler != null)
		{
			handler(soundId);
		}
	}

	/// <summary>Asks for a sound played at the source object's position.</summary>
	public static void Raise3DSound(string soundId, GameObject source)
	{
		Sound3DHandler handler = Sound3D;
		if (handler != null)
		{
			handler(soundId, source);
		}
	}

	public static void RaiseVertexAnimationPlay(GameObject animated, int animationName)
	{
		VertexAnimationHandler handler = VertexAnimationPlay;
		if (handler != null)
		{
			handler(animated, animationName);
		}
	}

	public static void RaiseOutOfResourcesDialogOpened(string reason)
	{
		OutOfResourcesHandler handler = OutOfResourcesDialogOpened;
		if (handler != null)
		{
			handler(reason);
		}
	}

	public static void RaiseNeedMorePremiumCurrency(string reason, string itemId, HCRemoveCancelHandler resetCallback)
	{
		NeedMorePremiumCurrencyHandler handler = NeedMorePremiumCurrency;
		if (handler != null)
		{
			handler(reason, itemId, resetCallback);
		}
	}

	/// <summary>
	/// Shared by the EntityHandler events. The handler is already a snapshot, because the event's
	/// value was copied into this parameter.
	/// </summary>
	private static void RaiseEntity(EntityHandler handler, GameObject entity)
	{
		if (handler != null)
		{
			handler(entity);
		}
	}

	/// <summary>
	/// Does the same for the two dialog events.
	/// </summary>
	private static void RaiseDialog(DialogHandler handler, string dialogId)
	{
		if (handler != null)
		{
			handler(dialogId);
		}
	}
}
