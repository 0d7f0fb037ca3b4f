/*
 * Vehicle record read from the game data by protobuf field number. It is registered as a ProtoData
 * subtype under the tag given in its attribute and holds only settable properties, with no logic
 * of its own.
 */
using ProtoBuf;

/// <summary>
/// A vehicle that drives the city's roads.
/// </summary>
[ProtoDerivedFromData(157, typeof(ProtoData))]
[ProtoContract]
public class ProtoVehicle : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string name { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public string prefab { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public float speed { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public float acceleration { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public float rotationSpeed { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public float weight { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public int levelLock { get; set; }

	[ProtoMember(8, IsRequired = false)]
	public eVehicleType vehicleType { get; set; }

	[ProtoMember(9, IsRequired = false)]
	public string spawnBuildingID { get; set; }
}
