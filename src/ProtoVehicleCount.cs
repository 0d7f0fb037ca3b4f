using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// How many cars drive for a number of road tiles.
/// </summary>
[ProtoDerivedFromData(158, typeof(ProtoData))]
[ProtoContract]
public class ProtoVehicleCount : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public KeyValuePair<int, int>[] roadCountToCarCount { get; set; }
}
