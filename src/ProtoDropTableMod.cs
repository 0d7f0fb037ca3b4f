using ProtoBuf;

/// <summary>
/// Changes to the drop rates of a drop table, by drop item.
/// </summary>
[ProtoDerivedFromData(166, typeof(ProtoData))]
[ProtoContract]
public class ProtoDropTableMod : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoDropTableModData[] modData { get; set; }
}
