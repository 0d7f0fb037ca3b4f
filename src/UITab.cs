/*
 * A generic tab button. On its first Awake or Select, it gathers the UITab components that
 * SVGameObjectUtil finds under its root transform and spawns its content from contentPrefab. Awake
 * then applies StartsSelected. Selecting a tab deactivates every other gathered tab, activates
 * this one and raises Selected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UITab : MonoBehaviour 
{
    public bool StartsSelected;
    public GameObject ActiveTab;
    public GameObject InactiveTab;

    public GameObject contentPrefab;
    private GameObject content = null;
    
    private List<UITab> allTabs;
    public event Action<UITab> Selected;

    void Awake()
    {
        // Initialize runs at most once, whichever of Awake or Select comes first, so the content
        // is spawned only once.
        if (allTabs == null)
        {
            Initialize();
        }
        SetStatus(StartsSelected); 
    }

    void Initialize()
    {
        allTabs = new List<UITab>();
        SVGameObjectUtil.GetComponentsInChildren<UITab>(transform.root, ref allTabs);

        if (contentPrefab != null)
        {
            content = NGUITools.AddChild(gameObject,contentPrefab);
        }
    }
    
    /// <summary>
    /// Changed the tab status.
    /// </summary>
    /// <param name="status"> true for active false for inactive</param>
    public virtual void SetStatus(bool status)
    {
        if(ActiveTab != null)
        {
            ActiveTab.SetActive(status);
        }
        if(InactiveTab != null)
        {
            InactiveTab.SetActive(!status);
        }
        if(content != null)
        {
            content.SetActive(status);    
        }
    }

    public void Select()
    {
        // Select can be called before Awake, for example while the object is still inactive, so it
        // initializes on demand.
        if (allTabs == null)
        {
            Initialize();
        }
        
        foreach (UITab tab in allTabs)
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

    private void OnClick()
    {
        Select();
    }
}
