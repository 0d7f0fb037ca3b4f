using ProtoBuf;

/// <summary>
/// A plain inventory item record: its icon and the inventory it is kept in.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(125, typeof(ProtoData))]
public class ProtoInventoryItem : ProtoData, IProtoInventoryItem
{
	[ProtoMember(1, IsRequired = false)]
	public string icon { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public string targetInventory { get; set; }
}
