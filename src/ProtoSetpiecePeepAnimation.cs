/*
 * Per-peep part of a setpiece: the archetype and prefab to spawn, its animation mapping and
 * duration, a spawn locator, a target, fade flags, street entry and exit flags, VFX and a wait
 * animation. startLocator returns peepSpawnLocatorName under another name.
 */
using ProtoBuf;
using System;
using System.ComponentModel;
[ProtoDerivedFromData(178,typeof(ProtoData))]
[System.Serializable]
[ProtoContract()]

public class ProtoSetpiecePeepAnimation: ProtoData, IProtoPeepIntroOutro
{ [ProtoMember(1, IsRequired = true)] 
		public  string peepArchetype { get; set; }
 [ProtoMember(2, IsRequired = true)] 
		public  string peepPrefabName { get; set; }
 [ProtoMember(3, IsRequired = true)] 
		public  string peepAnimationMappingName;
 /// <summary>
 /// DefaultValue matches the float.MaxValue initializer, so protobuf-net leaves that value out when
 /// writing and the initializer restores it when reading.
 /// </summary>
 [DefaultValue(float.MaxValue)]
[ProtoMember(4, IsRequired = false)] 
		public  float peepAnimationDuration = float.MaxValue;
 [ProtoMember(5, IsRequired = true)] 
		public  string peepSpawnLocatorName;
 [ProtoMember(6, IsRequired = true)] 
		public  SetpiecePeepAnimationPeepTarget peepTarget;
 [ProtoMember(7, IsRequired = true)] 
		public  bool fadesIn { get; set; }
 [ProtoMember(8, IsRequired = true)] 
		public  bool fadesOut { get; set; }
 [ProtoMember(9, IsRequired = false)] 
		public  string peepVfx;
 [ProtoMember(10, IsRequired = false)] 
		public  string peepVfxAttachPoint;
 [ProtoMember(11, IsRequired = false)] 
		public  bool fromStreet { get; set; }
 [ProtoMember(12, IsRequired = false)] 
		public  bool toStreet { get; set; }
 [ProtoMember(13, IsRequired = false)] 
		public  string waitAnimationName;
public ProtoSetpiecePeepAnimation()
{
}
	public string startLocator  { get{return peepSpawnLocatorName;} }
}
