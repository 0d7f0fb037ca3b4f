/*
 * Keeps a running per-item total of harvest production per second across registered harvestable
 * buildings, and reports it back as seconds per unit. The single instance is published through
 * Instance in Awake, and AddBuilding and RemoveBuilding adjust the totals.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.LogService;
using Wellezo.Dravalin;

public class HarvestManager : MonoBehaviour
{
    public const int HarvestAmountMax = int.MaxValue;
    public const int HarvestAmountMin = 1;

    /// <summary>
    /// Maps each harvest item name to the summed HarvestAmountPerSecond of registered buildings.
    /// </summary>
    private Dictionary<string, float> _itemGenerationMap;

    public static HarvestManager Instance { get; private set; }

	private void Awake()
	{
        Instance = this;
        _itemGenerationMap = new Dictionary<string, float>();
	}

    public void AddBuilding(HarvestableBuilding hb)
    {
        UpdateBuilding(hb, true);
    }

    public void RemoveBuilding(HarvestableBuilding hb)
    {
        UpdateBuilding(hb, false);
    }

    /// <summary>
    /// Ignores buildings with no item or a non-positive rate, and ignores a removal for an item
    /// never added.
    /// </summary>
    private void UpdateBuilding(HarvestableBuilding hb, bool add)
    {
        var itemName = hb.HarvestLoot.item;

        if (string.IsNullOrEmpty(itemName) || (!_itemGenerationMap.ContainsKey(itemName) && !add))
        {
            return;
        }

        if (hb.HarvestAmountPerSecond <= 0)
        {
            return; //You produce nothing? That doesn't make any sense 
        }

        //We're adding/removing some generation amount
        var generationDelta = hb.HarvestAmountPerSecond;
        if (!add)
        {
            generationDelta = generationDelta * -1;
        }

        float currentGeneration = _itemGenerationMap.ContainsKey(itemName) ? _itemGenerationMap[itemName] : 0;
        // On removal, a total approximately equal to this building's rate snaps to 0 to drop float
        // residue. For example, a total of 0.5 minus a building at 0.5 becomes 0.
        currentGeneration = !add && Mathf.Approximately(currentGeneration, hb.HarvestAmountPerSecond) ? 0 : currentGeneration + generationDelta;
        _itemGenerationMap[itemName] = currentGeneration;
    }

    /// <summary>
    /// Returns the inverse of the total. For example, 0.25 per second yields 4 and true; a missing
    /// or non-positive total yields 1 and false.
    /// </summary>
    public bool GenerationForItem(string itemName, out float generation)
    {
        generation = 0;
        bool itemFound = _itemGenerationMap.TryGetValue(itemName, out generation) && generation > 0;
        if (itemFound)
        {
            generation = 1 / generation;
        }
        else
        {
            generation = 1;
        }
        
        return itemFound;
    }
}
