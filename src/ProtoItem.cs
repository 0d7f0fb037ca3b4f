/*
 * Holds the data for an inventory item: cost tier values, set membership, sounds, donation and
 * heart values, rarity, icon and target inventory. protobuf-net reads and writes each serialized
 * member under its ProtoMember number, and those numbers need not follow declaration order.
 */
using ProtoBuf;
using UnityEngine;

[ProtoContract]
[ProtoItemValidator]
[ProtoDerivedFromData(103, typeof(ProtoData))]
public class ProtoItem : ProtoData, IProto, IProtoData, IProtoInventoryItem, IProtoItem
{
    /// <summary>
    /// New instances start both tier values at 1 rather than 0.
    /// </summary>
    [ProtoMember(3, IsRequired = false)]
    public float tierCostRatio = 1f;

    [ProtoMember(2, IsRequired = false)]
    public float tierCost = 1f;

    [ProtoMember(5, IsRequired = true)]
    [ProtoIdReferenceValidator("ConversionData_", null)]
    public string costTier;

    [ProtoMember(6, IsRequired = false)]
    public string setID;

    [ProtoMember(7, IsRequired = true)]
    public int setValue;

    [ProtoMember(8, IsRequired = false)]
    [ProtoIdReferenceValidator(typeof(ProtoSound), false, null)]
    public string soundDooberDropped;

    [ProtoMember(9, IsRequired = false)]
    [ProtoIdReferenceValidator(typeof(ProtoSound), false, null)]
    public string soundDooberCollected;

    /// <summary>
    /// The validator attribute is given a range of 0 to 1000 for this value.
    /// </summary>
    [ProtoMember(10, IsRequired = false)]
    [FloatRangeValidator(0f, 1000f)]
    public float donationPoints;

    [ProtoMember(11, IsRequired = false)]
    public int rarityValue;

    [ProtoMember(12, IsRequired = false)]
    public int suggestedLevel;

    [ProtoMember(13, IsRequired = false)]
    public ProtoItemTier tier;

    [ProtoMember(14, IsRequired = false)]
    [ProtoIdReferenceValidator(typeof(ProtoItem), false, null)]
    public string baseItemId;

    [ProtoMember(15, IsRequired = false)]
    public float heartValue;

    [IconReferenceValidator]
    [ProtoMember(1, IsRequired = false)]
    public string icon {
        get;
        set;
    }

    [ProtoMember(4, IsRequired=false)]
    public string targetInventory {
        get;
        set;
    }

    public ProtoItem()
    {
    }
}
