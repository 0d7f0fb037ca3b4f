/*
 * Holds protobuf-serialized settings for an automated city simulation: number of runs, level and
 * day limits, session length and frequency, strategy name, and placement styles for decorations,
 * houses and businesses.
 */
using ProtoBuf;

/// <summary>
/// Settings of one automated city simulation run.
/// </summary>
[ProtoDerivedFromData(164, typeof(ProtoData))]
[ProtoContract]
public class ProtoCitySimulationTest : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public int numRuns { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public int stopAtLevel { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public int stopAfterDay { get; set; }

	/// <summary>
	/// Session values are floats, so fractional minutes and sessions per day can be set.
	/// </summary>
	[ProtoMember(4, IsRequired = false)]
	public float sessionTimeMinutes { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public float sessionsPerDay { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public string curStrategyType { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public string decoPlacementStyle { get; set; }

	[ProtoMember(8, IsRequired = false)]
	public string housePlacementStyle { get; set; }

	[ProtoMember(9, IsRequired = false)]
	public string businessPlacementStyle { get; set; }
}
