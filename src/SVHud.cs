using UnityEngine;

/// <summary>
/// The root component of a HUD prefab; SVUIManager shows one HUD per game state. Finds the
/// resource displays laid out in it.
/// </summary>
public class SVHud : MonoBehaviour
{
	/// <summary>
	/// The display (active or not) under this HUD showing that resource, or null.
	/// </summary>
	public SVHudResourceDisplay GetHudDisplayForResourceName(string resourceName)
	{
		foreach (SVHudResourceDisplay display in GetComponentsInChildren<SVHudResourceDisplay>(true))
		{
			if (display.resourceName == resourceName)
			{
				return display;
			}
		}
		return null;
	}

	/// <summary>
	/// The HUD's market button: opens the market.
	/// </summary>
	public void OnMarketClicked()
	{
		MarketDialog.OpenMarketDialog(null);
	}

	/// <summary>
	/// The HUD's DebugPanelButton (usable during forced flows): opens the QA panel.
	/// </summary>
	public void OnDebugPanelClicked()
	{
		SVUIManager.Instance.OpenDialogByProtoId("DebugPanel");
	}

	/// <summary>
	/// The HUD's premium-currency button: opens the store.
	/// </summary>
	public void OnStoreClicked()
	{
		IAPDialog.TryOpenIAPDialog(IAPDialog.ViewReason.HUD);
	}

	/// <summary>
	/// The HUD's settings button (TopLeft/Settings/SettingsButton, which the forced flows look up): opens the settings.
	/// </summary>
	public void OnSettingsClicked()
	{
		SVUIManager.Instance.OpenDialogByProtoId("SettingsDialog");
	}

	/// <summary>
	/// The HUD's inventory button (shown once the flag HUD_Inventory is set): opens the inventory.
	/// </summary>
	public void OnInventoryClicked()
	{
		SVUIManager.Instance.OpenDialogByProtoId("CityInventoryDialog");
	}

	/// <summary>
	/// Same as GetHudDisplayForResourceName.
	/// </summary>
	public SVHudResourceDisplay FindDisplayForResource(string resourceName)
	{
		return GetHudDisplayForResourceName(resourceName);
	}
}
