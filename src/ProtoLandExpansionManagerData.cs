using ProtoBuf;

/// <summary>
/// The land expansions of a gameboard and the investments that unlock them in turn.
/// </summary>
[ProtoDerivedFromData(151, typeof(ProtoData))]
[ProtoContract]
public class ProtoLandExpansionManagerData : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoLandExpansion[] expansionData { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public ProtoInvestment[] unlockInvestments { get; set; }

	/// <summary>
	/// Id of the expansion data of a gameboard: "LandExpansionManager_" followed by the gameboard id.
	/// </summary>
	public static string GetKeyForGameboardId(string gameboardId)
	{
		return "LandExpansionManager_" + gameboardId;
	}
}
