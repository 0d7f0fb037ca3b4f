/*
 * Shows the builder button only while another "Builders" inventory upgrade exists, and rechecks
 * whenever the Builders cap changes. A click opens the buy dialog and records a stat, or shows a
 * centered fly-off message when no upgrade remains.
 */
using UnityEngine;

public class BuilderResourceButton : MonoBehaviour
{
	public string buyDialogId;
	public GameObject visual; //this is Holder here -- holds all that should be enabled/disabled.
	/// <summary>
	/// Set by CheckAndHideButton. Null means there is no further upgrade, which both hides the
	/// visual and makes a click show the no-upgrade text.
	/// </summary>
	private ProtoInventoryUpgrade _nextUpgrade;
	
	public void Start()
	{
		CappedInventory.ItemCapUpdated += OnItemCapUpdated;
		CheckAndHideButton();
	}

	public void AddBuilderClicked()
	{
		if (_nextUpgrade == null) 
		{
			string dialogTitle = LocHelper.TDialog("BuyBuilder_NoUpgrade");
			SVFlyOffTextManager.Instance.SpawnTextScreenCenter(dialogTitle, 3.0f, Color.white, true, true, false);
		}
		else 
		{
			SVUIManager.Instance.QueueDialogByProtoId(buyDialogId);
			StatManager.Instance.TrackCount("hud", "click", "builder", "open", null, null, BuilderManager.Instance.BuildersAvailable, BuilderManager.Instance.MaxBuilders.ToString());
		}
	}

	private void OnItemCapUpdated(string item, int delta)
	{
		if (item == "Builders")
		{
			CheckAndHideButton();
		}
	}
	
	private void OnDestroy()
	{
		CappedInventory.ItemCapUpdated -= OnItemCapUpdated;
	}

	private void CheckAndHideButton()
	{
		_nextUpgrade = InventoryUpgradeManager.Instance.GetNextUpgradeForInventory("Builders");
		visual.SetActive(_nextUpgrade != null);
	}
}
