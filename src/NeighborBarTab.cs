/*
 * Drives one neighbor-bar tab button. It switches between its active and inactive visuals and
 * shows or hides a content object spawned from contentPrefab; on click it deselects the other tabs
 * before activating itself and raising Selected. It also reports a stats name for its tab type.
 */
using System;
using UnityEngine;
using Wellezo.Core.RuntimeGuard;

public class NeighborBarTab : MonoBehaviour
{
    public enum TabType
    {
        Friends,
        Following,
        Followers,
        Explore
    }
    
    public TabType Type;

    public GameObject ActiveTab;
    public GameObject InactiveTab;
    public GameObject NoFriends;
    public GameObject contentPrefab;

    private GameObject content;
    private NeighborBarTab[] allTabs;
    
    // Selected event handler
    public event Action<NeighborBarTab> Selected;

    private void Awake()
    {
        // Sibling tabs, inactive ones and this tab included, are collected only once here, so tabs
        // added under the parent later are not deselected by Select.
        allTabs = transform.parent.GetComponentsInChildren<NeighborBarTab>(true);

        if (contentPrefab != null)
        {
            content = NGUITools.AddChild(gameObject, contentPrefab);
        }

        // Every tab starts inactive; nothing here selects a default tab.
        SetStatus(false);
    }
    
    /// <summary>
    /// Changed the tab status.
    /// </summary>
    /// <param name="status"> true for active false for inactive</param>
    public void SetStatus(bool status)
    {
        if (ActiveTab != null)
        {
            ActiveTab.SetActive(status);
        }
        if (InactiveTab != null)
        {
            InactiveTab.SetActive(!status);
        }
        if (content != null)
        {
            content.SetActive(status);
        }
        
        // Any status change hides the no-friends label, so a label shown earlier stays hidden
        // until SetNoFriends is called again.
        SetNoFriends(false);
    }

    public void SetNoFriends(bool show)
    {
        if (NoFriends != null)
        {
            NoFriends.SetActive(show);
        }
    }

    public void Select()
    {
        // Other tabs are deselected before this one is activated, and Selected is raised last,
        // after all visuals are updated.
        foreach (var tab in allTabs)
        {
            if (tab != this)
            {
                tab.SetStatus(false);
            }
        }
        
        SetStatus(true);

        if (Selected != null)
        {
            Selected(this);
        }
    }

    public string GetStatsName()
    {
        if (Type == TabType.Explore)
        {
            // Explore is reported as Featured; every other tab uses its enum name.
            return "Featured";
        }
        return Type.ToString();
    }

    private void OnClick()
    {
        // NGUI sends OnClick to the object that was clicked, so clicking the tab selects it.
        Select();
    }
}
