/*
 * Picks a scaffolding prefab for a building from its footprint and height. The footprint is
 * bucketed into one of four sizes, and the height chooses between the small and tall prefab lists.
 * The first list entry tagged with that size is returned, with the first entry as a fallback when
 * none matches.
 */
using UnityEngine;
using System;

public class ScaffoldingAssetsContainer : MonoBehaviour
{
    [Serializable]
    public class ScaffoldingPrefab
    {
        public eScaffoldingSize   Size;
        public GameObject         Prefab;
    }
    
    public enum eScaffoldingSize
    {
        kInvalid = -1,
        k2x2,
        k2x3,
        k3x3,
        k4x4,
        
        kNumScaffoldingSizes
    }
    
    
    [SerializeField]
    protected ScaffoldingPrefab[] _smallPrefabs;
    
    [SerializeField]
    protected ScaffoldingPrefab[] _tallPrefabs;
    
    [SerializeField]
    
    private float       _tallHeightThreshhold = 51.0f;
    
    public GameObject GetScaffoldingPrefab(
        int      obstructionX,
        int      obstructionZ,
        float    buildingHeight)
    {
        eScaffoldingSize scaffoldingSize = GetScaffoldingSize(obstructionX, obstructionZ);
        GameObject result = null;
        
        if(buildingHeight >= _tallHeightThreshhold)
        {
            result = GetScaffoldingPrefab(scaffoldingSize, _tallPrefabs);
        }
        else
        {
            result = GetScaffoldingPrefab(scaffoldingSize, _smallPrefabs);
        }
        
        return result;
    }
    
    private eScaffoldingSize GetScaffoldingSize(
        int x,
        int z)
    {
        eScaffoldingSize scaffoldingSize = eScaffoldingSize.kInvalid;
        
        // The first matching bucket wins, checked in order: 3x2 fails the 2-wide tests and lands
        // in k3x3, 1x4 lands in k4x4, and anything wider or deeper than 4 stays kInvalid.
        if(x <= 2 && z <= 2)
        {
            scaffoldingSize = eScaffoldingSize.k2x2;
        }
        else if(x <= 2 && z <= 3)
        {
            scaffoldingSize = eScaffoldingSize.k2x3;
        }
        else if(x <= 3 && z <= 3)
        {
            scaffoldingSize = eScaffoldingSize.k3x3;
        }
        else if(x <= 4 && z <= 4)
        {
            scaffoldingSize = eScaffoldingSize.k4x4;
        }
        
        return scaffoldingSize;
    }
    
    private GameObject GetScaffoldingPrefab(
        eScaffoldingSize        size,
        ScaffoldingPrefab[]     prefabs)
    {
        // A missing or empty list logs an error and returns null.
        if(prefabs == null || prefabs.Length == 0)
        {
            Debug.LogError("There are no scaffolding prefabs");
            return null;
        }
        
        foreach(ScaffoldingPrefab prefab in prefabs)
        {
            if(prefab.Size == size)
            {
                return prefab.Prefab;
            }
        }
        
        // An unmatched size, including kInvalid unless an entry is tagged with it, logs an error
        // and falls back to the first prefab in the list.
        Debug.LogError("There is no scaffolding asset of size: " + size.ToString());
        return prefabs[0].Prefab;
    }
}
