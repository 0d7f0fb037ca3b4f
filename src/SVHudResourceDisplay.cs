using UnityEngine;

/// <summary>
/// One resource's place on the HUD: it shows how many the player has (of the item, or of the
/// whole inventory when an inventory is named) and, for a capped inventory, the cap; it updates
/// when resources change. Doobers for the resource fly to DooberAnchor.
/// </summary>
public class SVHudResourceDisplay : MonoBehaviour
{
	/// <summary>
	/// The item or inventory this display stands for, e.g. "Coins" or "BuildingStorage".
	/// </summary>
	public string resourceName;

	/// <summary>
	/// The inventory counted instead of the item, when set.
	/// </summary>
	public string resourceInventory;

	public UILabel amountLabel;
	public UILabel capLabel;
	public GameObject DooberAnchor;

	public string ResourceName
	{
		get { return resourceName; }
	}

	public string ResourceInventory
	{
		get { return resourceInventory; }
	}

	/// <summary>
	/// How many the player has now.
	/// </summary>
	public int Amount
	{
		get
		{
			return string.IsNullOrEmpty(resourceInventory)
				? InventoryHelper.GetItemCount(resourceName)
				: InventoryHelper.GetInventoryCount(resourceInventory);
		}
	}

	/// <summary>
	/// The cap of the inventory shown, or 0 when it has none.
	/// </summary>
	public int Cap
	{
		get { return string.IsNullOrEmpty(resourceInventory) ? 0 : InventoryHelper.GetInventoryCap(resourceInventory); }
	}

	private void OnEnable()
	{
		SVEngineNotifications.ResourceChanged += OnResourceChanged;
		Refresh();
	}

	private void OnDisable()
	{
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
	}

	private void OnResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		if (itemName == resourceName || inventoryName == resourceName || (!string.IsNullOrEmpty(resourceInventory) && inventoryName == resourceInventory))
		{
			Refresh();
		}
	}

	/// <summary>
	/// Shows the current amount and cap.
	/// </summary>
	public void Refresh()
	{
		if (amountLabel != null)
		{
			amountLabel.text = Amount.ToString();
		}
		if (capLabel != null)
		{
			int cap = Cap;
			capLabel.text = cap > 0 ? cap.ToString() : string.Empty;
		}
	}
}
