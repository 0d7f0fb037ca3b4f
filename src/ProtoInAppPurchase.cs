using ProtoBuf;

/// <summary>
/// An in-app purchase package: the store's item code and the icon shown for it.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(131, typeof(ProtoData))]
public class ProtoInAppPurchase : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
	public string itemCode;

	[ProtoMember(9, IsRequired = false)]
	public string icon;
}
