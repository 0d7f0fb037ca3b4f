/*
 * Keeps a HUD alert badge in step with resource changes. After Init, it listens to
 * SVEngineNotifications.ResourceChanged until it is destroyed. It refreshes its cap and then its
 * amount whenever the changed item is the displayed resource, or an inventory item whose
 * targetInventory is that resource.
 */
using UnityEngine;

public class ProsAlertBadge : HudAlertBadge
{
    #region monobehaviour
    
    protected void Start()
    {
        Init();
        SVEngineNotifications.ResourceChanged += HandleResourceChanged;
    }
    
    protected void OnDestroy()
    {
        SVEngineNotifications.ResourceChanged -= HandleResourceChanged;
    }
    
    #endregion
    
    private bool ShouldUpdateDisplay(string resourceName)
    {
        var update = false;
        
        //Check if the changed inventory item matches what this display is displaying
        //check target first
        if(resourceName == _resourceDisplay.ResourceName)
        {
            update = true;
        }
        //check the targetInventory
        else
        {
            // Example: a change to an item whose proto data has targetInventory equal to the
            // displayed ResourceName also triggers an update; an item with no inventory proto data
            // does not.
            var data = SVProtoDatabase.GetDataByTypeAndId<IProtoInventoryItem>(resourceName);
            if(data != null && data.targetInventory == _resourceDisplay.ResourceName)
            {
                update = true;
            }
        }

        return update;
    }

    private void HandleResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
    {
        if(ShouldUpdateDisplay(itemName))
        {
            UpdateCap(true);
            UpdateAmount(false);
        }
    }
}
