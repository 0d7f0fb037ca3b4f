/*
 * A protobuf-serialized ProtoData subtype holding a UI prefab name (member 5) and its entry type
 * (member 6).
 */
using ProtoBuf;
using ProtoBuf.Meta;

[ProtoSkipOverrideCodeGenAttribute]
[ProtoContract]
[ProtoDerivedFromData(400, typeof(ProtoData))]
public class ProtoUIManagerData : ProtoData
{
	[ProtoMember(5)] 
	public string prefabName = default(string);
	
	[ProtoMember(6)] 
	public ProtoUIManagerEntryType prefabType = default(ProtoUIManagerEntryType);
}
