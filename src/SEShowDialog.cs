/*
 * Opens a dialog for a sequence step and customizes its labels and icons by tag. OnStart builds
 * tag-keyed lookups from _customLabelData and _customIconData, then starts the ShowDialog
 * coroutine unless building failed. ShowDialog waits for other dialogs to close when needed,
 * creates the instance and applies every matching customizer in its children. The lookups are
 * built once and kept across starts until OnReset clears them.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Wellezo.Core.Util;

public class SEShowDialog : SVSequenceEffect
{
    [SerializeField]
	protected List<SVCustomizableComponentLocData> _customLabelData;
    public List<SVCustomizableComponentIconData> CustomIconData
    {
        get { return _customIconData;  }
        set { _customIconData = value;}
    }
    [SerializeField]
	protected List<SVCustomizableComponentIconData> _customIconData;
    [SerializeField]
    [Tooltip("The dialog identifier which will be used to create the dialog instance")]
    protected SVSequenceDialogIdentifier _dialogIdentifier;
    
    /// <summary>
    /// Both maps stay null when no source list was given or when a duplicate tag was found, and
    /// GetCustomData treats a null map as having no entries.
    /// </summary>
    private Dictionary<string, SVCustomizableComponentLocData> _labelTagMap;
    private Dictionary<string, SVCustomizableComponentIconData> _iconTagMap;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        //The dialog identifier is required
        if (_dialogIdentifier == null || !_dialogIdentifier.ValidateFinder())
        {
            Fail("No dialog identifier or id specified to create a dialog!");
            return;
        }
    }

    protected override void OnStart()
    {
        // A duplicate tag fails the step inside this call, and the Failed check below then keeps
        // the dialog from opening.
        SetupCustomDataCache();

        if (!Failed)
        {
            StartCoroutine(ShowDialog());
        }
    }

    protected override void OnReset()
    {
        // Clearing the caches makes the next start rebuild them, so changes to the source lists,
        // including through CustomIconData, take effect.
        _labelTagMap = null;
        _iconTagMap = null;
    }

    private IEnumerator ShowDialog()
    {
        // If we're requesting a dialog that isn't an open dialog and there's a dialog currently open,
        // wait for that to close before opening the new one (if we don't do this, it replaces the dialog
        // that we want to see)
        if (!_dialogIdentifier.IsOpenDialog() && SVUIManager.Instance.AnyOpenDialogs())
        {
            while (SVUIManager.Instance.AnyOpenDialogs())
            {
                yield return null;
            }
        }
                  
        GameObject dialog = _dialogIdentifier.CreateInstance();
        if (dialog == null)
        {
            Fail("Failed to create dialog!");
        }
        else
        {
            ApplyCustomizers(dialog, _iconTagMap);
            ApplyCustomizers(dialog, _labelTagMap);

            Finish();
        }

        yield break;
    }

    /// <summary>
    /// Finds every customizer for TData under the dialog and gives each one the entry whose tag
    /// matches its own. For example, with label tags "title" and "body", a customizer tagged
    /// "title" is customized and one tagged "footer" is left untouched.
    /// </summary>
    private void ApplyCustomizers<TData>(GameObject dialog, Dictionary<string, TData> tagMap) where TData : SVCustomizableComponentData
    {
        List<SVDialogComponentCustomizer<TData>> customizers = new List<SVDialogComponentCustomizer<TData>>();
        SVGameObjectUtil.GetComponentsInChildren(dialog.transform, ref customizers);
        int numCustomizers = customizers.Count;

        for (int i = 0; i < numCustomizers; ++i)
        {
            SVDialogComponentCustomizer<TData> currentCustomizer = customizers[i];
            TData customData = GetCustomData(tagMap, currentCustomizer.tag);
            if (customData != null)
            {
                currentCustomizer.CustomizeFromData(customData);
            }
        }
    }

    private void SetupCustomDataCache()
    {
        if (_labelTagMap == null && _customLabelData != null)
        {
            _labelTagMap = BuildCustomDataCache(_customLabelData);
        }

        // The icon map is skipped once the label map has failed, so only the first duplicate is
        // reported.
        if (!Failed && _iconTagMap == null && _customIconData != null)
        {
            _iconTagMap = BuildCustomDataCache(_customIconData);
        }
    }

    private Dictionary<string, TData> BuildCustomDataCache<TData>(List<TData> sourceData)
        where TData : SVCustomizableComponentData
    {
        Dictionary<string, TData> tagMap = new Dictionary<string, TData>();

        for (int i = 0, iend = sourceData.Count; i < iend; ++i)
        {
            string tagKey = sourceData[i].tag;
            // A duplicate tag fails the step and discards the whole map instead of keeping a
            // partial one. For example, two entries tagged "title" give a null map.
            if (tagMap.ContainsKey(tagKey))
            {
                Fail("Duplicate data keys detected for tag : " + tagKey + " for data type : " + typeof(TData).Name);
                tagMap = null;
                break;
            }

            tagMap.Add(tagKey, sourceData[i]);
        }

        return tagMap;
    }

    /// <summary>
    /// Returns null when the map is null or has no entry for the key.
    /// </summary>
    private TData GetCustomData<TData>(Dictionary<string, TData> map, string key)
        where TData : SVCustomizableComponentData
    {
        TData customData = default(TData);
        if (map != null)
        {
            if (!map.TryGetValue(key, out customData))
            {
                customData = default(TData);
            }
        }

        return customData;
    }
}
