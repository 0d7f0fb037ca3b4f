/*
 * Weighted guild event table entry that awards one item amount.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(188,typeof(ProtoGuildWeightedTable))]
[System.Serializable]
[ProtoContract()]

public class ProtoGuildEventReward: ProtoGuildWeightedTable
{ [ProtoMember(2, IsRequired = false)] 
		public  ProtoItemAmount itemAmount;
public ProtoGuildEventReward()
{
}
}
