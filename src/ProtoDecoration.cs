/*
 * Describes a decoration building as protobuf-serialized data: builder use, area of effect, cost
 * increase, granted resources with maxima, placement sound and ambient animations. The copy
 * constructor backs Clone, groupName is fixed to "decoration", IsStampable depends on the "road"
 * tag, and grantToCap is always false.
 */
using ProtoBuf;
using UnityEngine;

/// <summary>
/// A decoration: grants resources, may affect the cells around it and plays ambient animations.
/// Roads are decorations tagged "road"; they are laid repeatedly in one go (stampable).
/// </summary>
[ProtoDerivedFromData(110, typeof(ProtoBuilding))]
[ProtoContract]
public class ProtoDecoration : ProtoBuilding, IProtoAreaOfEffect, IProtoResourceGranter, IProtoAmbientAnimations, IProtoStampable
{
	/// <summary>
	/// Overrides the base usesBuilder so it gets its own serialized field number here.
	/// </summary>
	[ProtoMember(21, IsRequired = false)]
	public override bool usesBuilder { get; set; }

	[ProtoMember(22, IsRequired = false)]
	public ProtoAreaOfEffect areaOfEffect { get; set; }

	[ProtoMember(23, IsRequired = false)]
	public ProtoItemAmount[] costIncrease { get; set; }

	[ProtoMember(24, IsRequired = false)]
	public ProtoItemAmount[] grantedResources { get; set; }

	[ProtoMember(25, IsRequired = false)]
	public ProtoItemAmount[] grantedResourcesMax { get; set; }

	[ProtoMember(26, IsRequired = false)]
	public string placementSound { get; set; }

	[ProtoMember(27, IsRequired = false)]
	public string[] ambientAnimations { get; set; }

	[ProtoMember(28, IsRequired = false)]
	public float[] ambientAnimationChances { get; set; }

	[ProtoMember(29, IsRequired = false)]
	public int[] ambientAnimationDurations { get; set; }

	[ProtoMember(30, IsRequired = false)]
	public int ambientAnimationInterval { get; set; }

	public ProtoDecoration()
	{
	}

	public ProtoDecoration(ProtoDecoration source) : base(source)
	{
		this.usesBuilder = source.usesBuilder;
		// The three item-amount arrays go through Copy, while areaOfEffect and the animation
		// arrays are assigned directly and stay shared with the source.
		this.areaOfEffect = source.areaOfEffect;
		this.costIncrease = source.costIncrease.Copy();
		this.grantedResources = source.grantedResources.Copy();
		this.grantedResourcesMax = source.grantedResourcesMax.Copy();
		this.placementSound = source.placementSound;
		this.ambientAnimations = source.ambientAnimations;
		this.ambientAnimationChances = source.ambientAnimationChances;
		this.ambientAnimationDurations = source.ambientAnimationDurations;
		this.ambientAnimationInterval = source.ambientAnimationInterval;
	}

	public override string groupName
	{
		get { return "decoration"; }
		// Writes are refused with a logged error; the getter keeps returning "decoration".
		set { Debug.LogError("' Set ' operation not support for ProtoDecoration.groupName on " + this.id); }
	}

	/// <summary>
	/// Roads (tag "road") are laid by stamping.
	/// </summary>
	public bool IsStampable
	{
		// A new tag array is built on each read; any decoration carrying the road tag counts as
		// stampable.
		get { return HasTags(new string[] { "road" }); }
	}

	/// <summary>
	/// Decorations never cap their grants.
	/// </summary>
	public bool grantToCap
	{
		get { return false; }
	}

	public override ProtoBuilding Clone()
	{
		return new ProtoDecoration(this);
	}
}
