/*
 * Base for guild event rewards and tasks; it holds the entry's integer weight.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(185,typeof(ProtoData))]
[System.Serializable]
[ProtoContract()]

public class ProtoGuildWeightedTable: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  int weight;
public ProtoGuildWeightedTable()
{
}
}
