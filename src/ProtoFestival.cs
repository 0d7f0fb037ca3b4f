/*
 * Defines a protobuf-serialized festival building made of five ProtoFestivalState records, plus
 * timing, pricing and UI sound fields. Each state gives prefab, actor and animation settings.
 * ProtoFestival extends ProtoBuilding, and Clone uses the copy constructor to build a new instance
 * with the same values. The state objects and arrays are shared by reference, not duplicated.
 * groupName always reads as a fixed string.
 */
using ProtoBuf;
using UnityEngine;

[ProtoAmbientAnimationsValidator]
[ProtoContract]
public class ProtoFestivalState : IProtoAmbientAnimations
{
	[ProtoMember(1, IsRequired = true)]
	[ResourcePathValidator]
	public string prefabName { get; set;}
	[ProtoMember(2, IsRequired = true)]
	[ResourcePathValidator]
	public string actorPrefabName { get; set;}
	[ProtoMember(3, IsRequired = false)]
	public float[] ambientAnimationChances { get; set;}
	[ProtoMember(4, IsRequired = false)]
	public int[] ambientAnimationDurations { get; set;}
	[ProtoMember(5, IsRequired = false)]
	public int ambientAnimationInterval { get; set;}
	[ProtoMember(6, IsRequired = false)]
	[ProtoIdArrayReferenceValidator(typeof(ProtoSetpieceAnimation))]
	public string[] ambientAnimations { get; set;}

	[ProtoMember(7, IsRequired = true)]
	public string setpieceAnimation { get; set; }
	[ProtoMember(8, IsRequired = true)]
	public string actorAnimation { get; set; }
}

[ProtoContract]
[ProtoDerivedFromData(112, typeof(ProtoBuilding))]
public class ProtoFestival : ProtoBuilding
{
	public ProtoFestival()
	{
	}

	/// <summary>
	/// base(source) copies the inherited fields first, then each festival property is copied here;
	/// a property added to this class must also be copied here or Clone will drop it.
	/// </summary>
	public ProtoFestival(ProtoFestival source) : base(source)
	{
		festivalDurationInSeconds = source.festivalDurationInSeconds;
		festivalCooldownInSeconds = source.festivalCooldownInSeconds;
		festivalCooldownPricing = source.festivalCooldownPricing;
		ruinedState = source.ruinedState;
		rebuildingState = source.rebuildingState;
		activeState = source.activeState;
		cooldownState = source.cooldownState;
		waitingState = source.waitingState;
		uiOpenSound = source.uiOpenSound;
	}

	public override string groupName { 
		get { 
			return "festival"; 
		} 
		// The assigned value is discarded and only an error naming this id is logged, so groupName
		// cannot be changed.
		set { 
			Debug.LogError("' Set ' operation not support for ProtoFestival.groupName on " + id); 
		}
	}
	[ProtoMember(21, IsRequired = false)]
	public int festivalDurationInSeconds { get; set;}
	[ProtoMember(22, IsRequired = false)]
	public int festivalCooldownInSeconds { get; set;}
	[ProtoMember(23, IsRequired = false)]
	public int festivalCooldownPricing { get; set; }
	[ProtoMember(24, IsRequired = true)]
	public ProtoFestivalState ruinedState { get ; set; }
	[ProtoMember(25, IsRequired = true)]
	public ProtoFestivalState rebuildingState { get ; set; }
	[ProtoMember(26, IsRequired = true)]
	public ProtoFestivalState activeState { get ; set ; }
	[ProtoMember(27, IsRequired = true)]
	public ProtoFestivalState cooldownState { get ; set ; }
	[ProtoMember(28, IsRequired = true)]
	public ProtoFestivalState waitingState { get ; set ; }
	[ProtoMember(29, IsRequired = false)]
	public string uiOpenSound { get; set; }

	/// <summary>
	/// Declared as ProtoBuilding to match the base override, so callers need a cast to reach the
	/// festival fields.
	/// </summary>
	public override ProtoBuilding Clone ()
	{
		return new ProtoFestival (this);
	}
}
