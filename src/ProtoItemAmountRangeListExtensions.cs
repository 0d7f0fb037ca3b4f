/*
 * Copies range arrays and turns them into concrete cost arrays, either by a random roll or by
 * fixed bounds for debugging. A null array gives null from both helpers.
 */
using System;
using ProtoBuf;

public static class ProtoItemAmountRangeListExtensions
{
    public static ProtoItemAmountRange[] Copy(this ProtoItemAmountRange[] itemList)
    {
        ProtoItemAmountRange[] result = null;
        if (itemList != null)
        {
            result = new ProtoItemAmountRange[itemList.Length];
            for (int i = 0; i < itemList.Length; i++)
            {
                result[i] = new ProtoItemAmountRange(itemList[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Normally each amount is rolled with UnityEngine.Random.Range, whose int form excludes the
    /// maximum: min 10 and max 15 give 10 to 14. With forceDebugCosts, useMinCosts picks 10,
    /// otherwise 15. useMinCosts has no effect without forceDebugCosts.
    /// </summary>
    public static ProtoItemAmount[] GeneratedCosts(this ProtoItemAmountRange[] itemList, bool forceDebugCosts = false, bool useMinCosts = false)
    {
        ProtoItemAmount[] result = null;
        if (itemList != null)
        {
            result = new ProtoItemAmount[itemList.Length];
            for (int i = 0; i < itemList.Length; i++)
            {
                if (!forceDebugCosts)
                {
                    result[i] = new ProtoItemAmount(itemList[i].item, UnityEngine.Random.Range(itemList[i].amountMin, itemList[i].amountMax));
                }
                else if (useMinCosts)
                {
                    result[i] = new ProtoItemAmount(itemList[i].item, itemList[i].amountMin);
                }
                else
                {
                    result[i] = new ProtoItemAmount(itemList[i].item, itemList[i].amountMax);
                }
            }
        }

        return result;
    }

    
}
