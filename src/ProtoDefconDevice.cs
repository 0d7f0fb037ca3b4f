using ProtoBuf;

/// <summary>
/// The performance level (defcon) a device model runs at.
/// </summary>
[ProtoDerivedFromData(161, typeof(ProtoData))]
[ProtoContract]
public class ProtoDefconDevice : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public int defconLevel { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public string description { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public int targetFrameRate { get; set; }
}
