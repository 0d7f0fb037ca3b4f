/*
 * Mastery table made of a required array of buckets.
 */
using ProtoBuf;
[ProtoDerivedFromData(174,typeof(ProtoData))]
[ProtoContract()]

public class ProtoMastery: ProtoData
{ [ProtoMember(1, IsRequired = true)] 
		public  ProtoMasteryBucket[] buckets;
public ProtoMastery()
{
}
}
