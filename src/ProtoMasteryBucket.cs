/*
 * Mastery bucket that pairs a minimum and a maximum integer with a string value; all three are
 * required.
 */
using ProtoBuf;
[ProtoDerivedFromData(175,typeof(ProtoData))]
[ProtoContract()]

public class ProtoMasteryBucket: ProtoData
{ [ProtoMember(1, IsRequired = true)] 
		public  int minValue;
 [ProtoMember(2, IsRequired = true)] 
		public  int maxValue;
 [ProtoMember(3, IsRequired = true)] 
		public  string stringValue;
public ProtoMasteryBucket()
{
}
}
