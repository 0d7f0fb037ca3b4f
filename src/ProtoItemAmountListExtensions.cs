/*
 * Adds lookup, counting and copying helpers on ProtoItemAmount arrays. Every helper accepts a null
 * array and treats it as having no entries.
 */
using ProtoBuf;

public static class ProtoItemAmountListExtensions
{
    /// <summary>
    /// Returns the first entry with that name, so later duplicates are skipped. The entries
    /// themselves must be non-null.
    /// </summary>
    public static ProtoItemAmount FindItemAmount(this ProtoItemAmount[] itemList, string item)
    {
        ProtoItemAmount result = null;
        if (itemList != null)
        {
            for (int i = 0; i < itemList.Length; i++)
            {
                if (itemList[i].item == item)
                {
                    result = itemList[i];
                    break;
                }
            }
        }
        return result;
    }

    public static bool ContainsItem(this ProtoItemAmount[] itemList, string item)
    {
        return itemList.FindItemAmount(item) != null;
    }

    /// <summary>
    /// Unlike FindItemAmount, this sums all matching entries. For example, Coins 10 and Coins 5
    /// give 15.
    /// </summary>
    public static int GetItemCount(this ProtoItemAmount[] itemList, string item)
    {
        int result = 0;
        if (itemList != null)
        {
            for (int i = 0; i < itemList.Length; i++)
            {
                if (itemList[i].item == item)
                {
                    result += itemList[i].amount;
                }
            }
        }
        return result;
    }

    public static bool HasItems(this ProtoItemAmount[] itemList)
    {
        return itemList != null && itemList.Length > 0;
    }

    /// <summary>
    /// True only for a single-entry array whose item is the hard currency; a mix with any other
    /// item returns false.
    /// </summary>
    public static bool IsHardCurrencyItemAmount(this ProtoItemAmount[] itemList)
    {
        return itemList != null
            && itemList.Length == 1
            && itemList[0].item == GameProtoDatabase.GetHardCostCurrencyName();
            
    }

    /// <summary>
    /// Copies one level deep: a new array holding a new ProtoItemAmount for each entry.
    /// </summary>
    public static ProtoItemAmount[] Copy(this ProtoItemAmount[] itemList)
    {
        ProtoItemAmount[] result = null;
        if (itemList != null)
        {
            result = new ProtoItemAmount[itemList.Length];
            for (int i = 0; i < itemList.Length; i++)
            {
                result[i] = new ProtoItemAmount(itemList[i]);
            }
        }
        return result;
    }
}
