/*
 * Setpiece animation: lists of peep, peep sequence and prop animations, one vehicle animation,
 * idle and in-progress animation names, a sound, fades, a VFX prefab, an end condition and a
 * duration, plus a flag for whether it triggers peep spawning and attraction. ProtoAttraction
 * holds one of these and ProtoCityProject holds a list.
 */
using ProtoBuf;
[ProtoDerivedFromData(177,typeof(ProtoData))]
[ProtoContract()]

public class ProtoSetpieceAnimation: ProtoData
{ [SpreadsheetSubtable()]
[ProtoMember(2, IsRequired = true)] 
		public  ProtoSetpiecePeepAnimation[] peepAnimations;
 /// <summary>
 /// Tag 14 sits between tags 2 and 3 here; protobuf-net matches members by tag number, not by
 /// declaration order.
 /// </summary>
 [SpreadsheetSubtable()]
[ProtoMember(14, IsRequired = true)] 
		public  ProtoSetpiecePeepSeqAnimation[] peepSeqAnimations;
 [SpreadsheetSubtable()]
[ProtoMember(3, IsRequired = true)] 
		public  ProtoSetpiecePropAnimation[] propAnimations;
 [SpreadsheetSubtable()]
[ProtoMember(4, IsRequired = true)] 
		public  ProtoSetpieceVehicleAnimation vehicleAnimation;
 [ProtoMember(5, IsRequired = false)] 
		public  string inProgressAnimation;
 [ProtoMember(6, IsRequired = false)] 
		public  string idleAnimation;
 [ProtoMember(7, IsRequired = true)] 
		public  bool willTriggerSpawnAndAttractPeeps;
 [ProtoMember(8, IsRequired = false)] 
		public  string soundName;
 [ProtoMember(9, IsRequired = false)] 
		public  float fadeInSeconds;
 [ProtoMember(10, IsRequired = false)] 
		public  float fadeOutSeconds;
 [ProtoMember(11, IsRequired = false)] 
		public  SetpieceAnimationEndCondition endCondition;
 [ProtoMember(12, IsRequired = false)] 
		public  float duration = float.MaxValue;
 [ProtoMember(13, IsRequired = false)] 
		public  string vfxPrefabName;
public ProtoSetpieceAnimation()
{
}
public ProtoSetpieceAnimation(ProtoSetpieceAnimation source)
{
		idleAnimation = source.idleAnimation;
}
}
