using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Peep spawning settings: how many peeps walk around at a given population (pairs of population
/// and peep count, by ascending population) and how far buildings may raise that limit.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(127, typeof(ProtoData))]
public class ProtoPeepManager : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public KeyValuePair<int, int>[] peepCountAtPopulation;

	[ProtoMember(2, IsRequired = false)]
	public float buildingPeepLimitMultiplier = 1f;
}
