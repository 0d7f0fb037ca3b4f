/*
 * Extends ProtoData with two optional strings, action and objtype, serialized as protobuf fields 2
 * and 3.
 */
using ProtoBuf;

[ProtoContract]
[ProtoDerivedFromData(136, typeof(ProtoData))]
public class ProtoFacebookObject : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
	public string action { get; set; }
	[ProtoMember(3, IsRequired = false)]
	public string objtype { get; set; }
}
