/*
 * Prop part of a setpiece: a required prefab name and spawn locator, plus an optional animation
 * name, VFX and VFX attach point.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(179,typeof(ProtoData))]
[System.Serializable]
[ProtoContract()]

public class ProtoSetpiecePropAnimation: ProtoData
{ [ProtoMember(1, IsRequired = true)] 
		public  string propPrefabName;
 [ProtoMember(2, IsRequired = false)] 
		public  string propAnimationName;
 [ProtoMember(3, IsRequired = true)] 
		public  string propSpawnLocatorName;
 [ProtoMember(4, IsRequired = false)] 
		public  string propVfx;
 [ProtoMember(5, IsRequired = false)] 
		public  string propVfxAttachPoint;
public ProtoSetpiecePropAnimation()
{
}
}
