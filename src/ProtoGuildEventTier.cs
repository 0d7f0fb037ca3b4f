/*
 * Guild event tier that holds an array of reward threshold values.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(187,typeof(ProtoData))]
[System.Serializable]
[ProtoContract()]

public class ProtoGuildEventTier: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  int[] rewardThreshold;
public ProtoGuildEventTier()
{
}
}
