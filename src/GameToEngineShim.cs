/*
 * Connects game data to engine services: it supplies the user-blob save callbacks with absolute
 * XP, progress and a snapshot of key currencies, keeps an "absxp" counter in step with XP changes,
 * and times game loads with a PerformanceLogger. Subscriptions made in Awake are undone in
 * OnDestroy, apart from the blob-progress registration. The perf logger is started unconditionally
 * in Awake, and afterwards is created or destroyed according to the PerformanceLoggerEnabled proto
 * setting whenever experiment overrides arrive.
 */
using System.Collections.Generic;
using UnityEngine;

using Cityville;
using Wellezo.PerfMetrics;

/// <summary>
/// Global/framework stuff
/// </summary>
public class GameToEngineShim : MonoBehaviour, IUserBlobProgressCallbacks
{
    private PerformanceLogger _perfLogger;

    //------------------------
    // protected methods
    //------------------------
    void Awake()
    {
        SVGameManager.Instance.RegisterForUserBlobProgress(this);
        SVEngineNotifications.ResourceChanged += ResourceChangedCallback;
        SVEngineNotifications.GameWillLoad += OnGameWillLoad;
        SVEntityChunkManager.LoadAddedEntitiesComplete += OnGameDidLoad;
        SVExperimentManagerBase.OnNewExperimentOverrides += ConfigurePerfLogger;
        // Forces the logger on at startup without reading the setting, so the setting only takes
        // effect on the next override event.
        ConfigurePerfLogger(true);
    }

    void OnDestroy()
    {
        SVEngineNotifications.ResourceChanged -= ResourceChangedCallback;
        SVEngineNotifications.GameWillLoad -= OnGameWillLoad;
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnGameDidLoad;
        SVExperimentManagerBase.OnNewExperimentOverrides -= ConfigurePerfLogger;
    }

    private void Start()
    {
        GameSounds.AddGameSounds();
    }

    public int GetBlobProgressToSave()
    {
        return InventoryHelper.Currency.GetCount("absxp");
    }

    public int GetBlobSubProgressToSave()
    {
        return InventoryHelper.Currency.GetCount("progress");
    }

    public Dictionary<string, object> GetBlobProgressDetailsToSave()
    {
        CappedInventory inventory = InventoryHelper.Currency;
        Dictionary<string, object> dict = new Dictionary<string, object>();

        dict["lastPlayed"] = SVTime.CurrentUnix();
        dict[SVLevelManager.Instance.LevelCurrencyName] = inventory.GetCount(SVLevelManager.Instance.LevelCurrencyName);
        dict[SVLevelManager.Instance.XpCurrencyName] = inventory.GetCount(SVLevelManager.Instance.XpCurrencyName);
        dict[InventoryHelper.COINS_ITEM_NAME] = inventory.GetCount(InventoryHelper.COINS_ITEM_NAME);
        dict[InventoryHelper.HC_ITEM_NAME] = inventory.GetCount(InventoryHelper.HC_ITEM_NAME);
        dict[InventoryHelper.GOODS_ITEM_NAME] = inventory.GetCount(InventoryHelper.GOODS_ITEM_NAME);

        return dict;
    }

    //------------------------
    // private methods
    //------------------------
    void ResourceChangedCallback(string inventoryName, string itemName, int amount, int delta, string reason)
    {

        // A null inventory or item name counts as a match, so such events still add to absxp.
        if (inventoryName != null && inventoryName != SVInventoryManager.Instance.CurrencyInventoryName)
        {
            return;
        }

        if (itemName != null && itemName != SVLevelManager.Instance.XpCurrencyName)
        {
            return;
        }

        // Adds the size of the XP change, so gains and losses both raise absxp: a delta of -5 adds
        // 5.
        SVInventoryManager.Instance.Add(SVInventoryManager.Instance.CurrencyInventoryName, "absxp", Mathf.Abs(delta), "AbsXp");

        // Progress resets only when XP rises; a zero or negative delta stops after the absxp
        // update.
        if (delta <= 0)
        {
            return;
        }

        InventoryHelper.ResetProgress();
    }

    private void OnGameWillLoad()
    {
        if (_perfLogger != null)
        {
            _perfLogger.GameLoadStarted();
        }
    }

    private void OnGameDidLoad()
    {
        if (_perfLogger != null)
        {
            _perfLogger.GameLoadEnded();
        }
    }

    private void ConfigurePerfLogger()
    {
        bool activate = (bool)SVProtoDatabase.GetSetting("PerformanceLoggerEnabled");

        this.ConfigurePerfLogger(activate);
    }

    private void ConfigurePerfLogger(bool activate)
    {
        if (activate == true)
        {
            // This guard keeps repeated activate calls from adding a second PerformanceLogger
            // component.
            if (_perfLogger == null)
            {
                _perfLogger = this.gameObject.AddComponent<PerformanceLogger>();

                _perfLogger.SetBuildId(SVPlugin.GetBundleVersion());

                _perfLogger.StartLogger();
            }
        }
        else
        {
            if (_perfLogger != null)
            {
                Destroy(_perfLogger);
                // Cleared so a later activate creates a fresh component instead of reusing the
                // destroyed one.
                _perfLogger = null;
            }
        }
    }
}
