/*
 * Protobuf contract holding one optional package name string as field 1.
 */
using ProtoBuf;

[ProtoContract]
public class ProtoTargetedIAPInfo
{
	[ProtoMember(1, IsRequired = false)]
	public string IAPPackageName;
}
