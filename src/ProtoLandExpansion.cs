using ProtoBuf;

/// <summary>
/// One land expansion: where it is, what unlocks it and what it costs.
/// </summary>
[ProtoContract]
public class ProtoLandExpansion
{
	[ProtoMember(1, IsRequired = false)]
	public LandExpansionType expansionType { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public ProtoPreReqInfo zonePreReq { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public ProtoInvestment unlockInvestment { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public int x { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public int y { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public bool checkForAdjacentExpansion { get; set; }

	/// <summary>
	/// The expansion's grid position as "x,y", the key expansions are saved and looked up by.
	/// </summary>
	public string key
	{
		get { return x + "," + y; }
	}
}
