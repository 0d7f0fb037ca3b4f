/*
 * Holds protobuf-serialized quality settings for one performance level: peep, car and tree counts,
 * toggles for vignette, fog, clouds, effects, depth of field and mesh merging, shader LOD, quality
 * setting, camera factors and target frame rate.
 */
using ProtoBuf;

/// <summary>
/// Quality settings of one performance level (defcon).
/// </summary>
[ProtoDerivedFromData(160, typeof(ProtoData))]
[ProtoContract]
public class ProtoDefconValues : ProtoData
{
	/// <summary>
	/// Every field is optional, so one absent from the data keeps its default of 0, false or 0f.
	/// </summary>
	[ProtoMember(1, IsRequired = false)]
	public int numPeeps { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public int numCars { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public int numTrees { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public bool showVignette { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public bool showFog { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public bool showClouds { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public bool showEffects { get; set; }

	[ProtoMember(8, IsRequired = false)]
	public bool showDOF { get; set; }

	[ProtoMember(9, IsRequired = false)]
	public int shaderLOD { get; set; }

	[ProtoMember(10, IsRequired = false)]
	public int qualitySetting { get; set; }

	[ProtoMember(11, IsRequired = false)]
	public float zoomLimitFactor { get; set; }

	[ProtoMember(12, IsRequired = false)]
	public float fovFactor { get; set; }

	[ProtoMember(13, IsRequired = false)]
	public float cameraRotateLimitFactor { get; set; }

	[ProtoMember(14, IsRequired = false)]
	public bool meshMergeEnabled { get; set; }

	[ProtoMember(15, IsRequired = false)]
	public int targetFrameRate { get; set; }
}
