/*
 * Extends ProtoData with two required integer coordinate arrays, serialized as protobuf fields 2
 * and 3.
 */
using ProtoBuf;


[ProtoContract]
[ProtoDerivedFromData(116, typeof(ProtoData))]
public class ProtoMapDebris : ProtoData
{
	[ProtoMember(2, IsRequired = true)]
	public int[] xcoords { get; set; }

	[ProtoMember(3, IsRequired = true)]
	public int[] ycoords { get; set; }
}
