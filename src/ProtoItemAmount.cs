/*
 * Represents a quantity of one item by name, used for costs, rewards and grants. Two instances are
 * equal when both item and amount match; the == operator, both Equals methods and the hash all
 * follow that rule. Ordering is by item name, then by amount. Implicit conversions turn an amount
 * into a KeyValuePair or an item__amount string and back. Serialize and Deserialize are thin
 * wrappers over the string conversions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ProtoBuf;
using System.Text;

[Serializable]
[StructLayout(LayoutKind.Sequential)]
[ProtoContract]
[ProtoItemAmountValidator]
public class ProtoItemAmount : IEquatable<ProtoItemAmount>, IEquatable<KeyValuePair<string, int>>, IComparable<ProtoItemAmount>
{
    [ProtoMember(1, IsRequired = true)]
    [ProtoIdReferenceAttribute(typeof(ProtoItem))]
    public string item;

    /// <summary>
    /// The validator allows any non-negative int.
    /// </summary>
    [ProtoMember(2, IsRequired = true)]
    [IntRangeValidator(0, 2147483647)]
    public int amount;

    public ProtoItemAmount()
    {
        this.item = string.Empty;
        this.amount = 0;
    }

    public ProtoItemAmount(string itemName, int itemAmount)
    {
        // A null name is stored as empty, so instances built here keep the non-null item that
        // GetHashCode relies on.
        this.item = itemName ?? string.Empty;
        this.amount = itemAmount;
    }

    public ProtoItemAmount(ProtoItemAmount source) : this(source.item, source.amount) { }

    public ProtoItemAmount(KeyValuePair<string, int> source)
    {
        this.item = source.Key.ToString();
        this.amount = source.Value;
    }

    public override string ToString()
    {
        string amountText = this.amount.ToString();
        string itemName = (!string.IsNullOrEmpty(this.item)) ? this.item : "unknown";
        // For example, 1 Wood prints as "ProtoItemAmount : 1 Wood", 2 Wood adds an s, and an empty
        // name prints as unknown.
        string pluralSuffix = (this.amount == 1) ? string.Empty : "s";
        return string.Format("ProtoItemAmount : {0} {1}{2}", amountText, itemName, pluralSuffix);
    }

    /// <summary>
    /// Entries are joined with " ," (a space before the comma). The list must be non-null.
    /// </summary>
    public static string ListToString(List<ProtoItemAmount> amounts)
    {
        StringBuilder stringBuilder = new StringBuilder();
        bool isFirst = true;
        foreach (ProtoItemAmount current in amounts)
        {
            if (!isFirst)
            {
                stringBuilder.Append(" ,");
            }
            string amountText = current.amount.ToString();
            string itemName = (!string.IsNullOrEmpty(current.item)) ? current.item : "unknown";
            stringBuilder.AppendFormat("{0} {1}", amountText, itemName);
            isFirst = false;
        }
        return stringBuilder.ToString();
    }

    public bool Equals(ProtoItemAmount check)
    {
        // Defers to the == operator, so value equality works the same way everywhere.
        return this == check;
    }

    public bool Equals(KeyValuePair<string, int> check)
    {
        return this.item == check.Key && this.amount == check.Value;
    }

    /// <summary>
    /// A null other sorts before this. Names are compared with string.CompareTo, which is
    /// culture-sensitive, and only equal names fall through to comparing amounts.
    /// </summary>
    public int CompareTo(ProtoItemAmount other)
    {
        int result = 0;
        if (other == null) //other < this
        {
            result = 1;
        }
        else if (other.item != this.item)
        {
            result = this.item.CompareTo(other.item); 
        }
        else
        {
            result = this.amount.CompareTo(other.amount);
        }

        return result;
    }

    public override bool Equals(object obj)
    {
        return this.Equals(obj as ProtoItemAmount);
    }

    public override int GetHashCode()
    {
        // XOR of the two hashes stays consistent with ==, since equal instances share item and
        // amount.
        return this.item.GetHashCode() ^ this.amount.GetHashCode();
    }

    public static ProtoItemAmount Deserialize(string source)
    {
        // Relies on the implicit string conversion below.
        return source;
    }

    public static string Serialize(ProtoItemAmount source)
    {
        return source;
    }

    public static implicit operator ProtoItemAmount(KeyValuePair<string, int> source)
    {
        return new ProtoItemAmount(source);
    }

    public static implicit operator KeyValuePair<string, int>(ProtoItemAmount source)
    {
        return new KeyValuePair<string, int>(source.item, source.amount);
    }

    /// <summary>
    /// Null or empty input gives null. For example, "Wood__5" splits into "Wood" and "5", giving 5
    /// Wood. A string without exactly one "__" separator logs an error and yields an empty amount.
    /// A non-numeric amount part makes int.Parse throw.
    /// </summary>
    public static implicit operator ProtoItemAmount(string source)
    {
        ProtoItemAmount result = null;
        if (string.IsNullOrEmpty(source))
        {
            result = null;
        }
        else
        {
            string[] parts = source.Split(new string[]
            {
                "__"
            }, StringSplitOptions.None);
            if (parts.Length == 2)
            {
                string itemName = parts[0];
                int itemAmount = int.Parse(parts[1]);
                result = new ProtoItemAmount(itemName, itemAmount);
            }
            else
            {
                Debug.LogError("Failed to implicitly convert " + source + " to a ProtoItemAmount!");
                result = new ProtoItemAmount();
            }
        }
        return result;
    }

    public static implicit operator string(ProtoItemAmount source)
    {
        // The inverse of the conversion above: 5 Wood becomes "Wood__5".
        return source.item + "__" + source.amount.ToString();
    }



    /// <summary>
    /// Both null counts as equal and exactly one null as unequal; otherwise item and amount must
    /// both match.
    /// </summary>
    public static bool operator ==(ProtoItemAmount a, ProtoItemAmount b)
    {
        bool result;
        if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
        {
            result = true;
        }
        else
        {
            if (!ReferenceEquals(a, null) && !ReferenceEquals(b, null))
            {
                if (a.item == b.item && a.amount == b.amount)
                {
                    result = true;
                    return result;
                }
            }
            result = false;
        }
        return result;
    }

    public static bool operator !=(ProtoItemAmount a, ProtoItemAmount b)
    {
        return !(a == b);
    }
}
