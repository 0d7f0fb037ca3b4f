/*
 * A HUD badge that reacts when the capacity of its displayed resource goes up. Start runs Init,
 * fills any assigned labels with localized text and subscribes to CappedInventory.ItemCapUpdated,
 * which OnDestroy removes again. Matching capacity increases refresh the cap after a one-second
 * delay.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class ProsAlertCapacityBadge : HudAlertBadge
{
    [SerializeField]
    protected UILabel _newLabel;
    [SerializeField]
    protected UILabel _progressLabel;
    [SerializeField]
    protected UILabel _completedLabel;

    /// <summary>
    /// False until the first matching capacity increase, which is only recorded; each later
    /// increase schedules the delayed update.
    /// </summary>
    private bool _hasBeenInitialized;

    #region monobehaviour
    
    protected void Start()
    {
        Init();

        if (_newLabel != null)
        {
            _newLabel.text = ZLoc.T2("Dialogs", "New!");
        }
        
        if (_progressLabel != null)
        {
            _progressLabel.text = ZLoc.T2("Dialogs", "Progress!");
        }
        
        if (_completedLabel != null)
        {
            _completedLabel.text = ZLoc.T2("Dialogs", "Upgraded!");
        }
        
        CappedInventory.ItemCapUpdated += OnItemCapUpdated;
    }
    
    protected void OnDestroy()
    {
        CappedInventory.ItemCapUpdated -= OnItemCapUpdated;
    }
    
    #endregion
    
    private void OnItemCapUpdated(string itemName, int delta)
    {
        // Only increases count, so a delta of zero or below is ignored; a match on either the
        // resource name or its inventory name is enough.
        if (delta > 0)
        {                                                                                                                  
            if ((itemName == _resourceDisplay.ResourceName) || (itemName == _resourceDisplay.ResourceInventory))
            {
                if (_hasBeenInitialized)
                {
                    StartCoroutine(InvokeAfterDelay(
                        () =>
                        {
                            if (this != null)
                            {
                                // By the time the delayed action runs, the flag is already true,
                                // so UpdateCap receives false. The null check skips the update if
                                // the badge was destroyed during the wait.
                                UpdateCap(!_hasBeenInitialized);
                            }
                        }
                        , 1f)); // 1 second
                }

                _hasBeenInitialized = true;
            }
        }
    }

    private static System.Collections.IEnumerator InvokeAfterDelay(System.Action action, float delaySeconds)
    {
        // WaitForSeconds uses scaled time, so a time scale of zero holds the action back.
        yield return new WaitForSeconds(delaySeconds);
        action();
    }
}
