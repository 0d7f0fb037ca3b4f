/*
 * Describes an item with a minimum and maximum amount; GeneratedCosts turns these into concrete
 * ProtoItemAmount costs. The copy constructor copies all three fields, and a null name becomes
 * empty.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using ProtoBuf;

[Serializable]
[StructLayout(LayoutKind.Sequential)]
[ProtoContract]
public class ProtoItemAmountRange
{
    [ProtoMember(1, IsRequired = true)]
    [ProtoIdReferenceValidator(typeof(IProtoInventoryItem), false, null)]
    public string item;

    /// <summary>
    /// This is the lower bound, and it is used directly when debug costs ask for minimums.
    /// </summary>
    [ProtoMember(2, IsRequired = true)]
    public int amountMin;

    [ProtoMember(3, IsRequired = true)]
    public int amountMax;

    public ProtoItemAmountRange()
    {
        this.item = string.Empty;
        this.amountMin = 0;
        this.amountMax = 0;
    }

    public ProtoItemAmountRange(string itemName, int itemAmountMin, int itemAmountMax)
    {
        this.item = itemName ?? string.Empty;
        this.amountMin = itemAmountMin;
        this.amountMax = itemAmountMax;
    }

    public ProtoItemAmountRange(ProtoItemAmountRange source) : this(source.item, source.amountMin, source.amountMax) { }

}
