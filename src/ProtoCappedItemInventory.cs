/*
 * Item inventory that adds starting caps per item, a starting total cap (0 unless the data sets
 * it) and a maximum total cap.
 */
using ProtoBuf;
[ProtoDerivedFromData(171,typeof(ProtoItemInventory))]
[ProtoContract()]

public class ProtoCappedItemInventory: ProtoItemInventory
{ [ProtoMember(11, IsRequired = false)] 
		public  ProtoItemAmount[] initialCaps;
 [ProtoMember(12, IsRequired = false)] 
		public  int initialTotalCap = 0;
 [ProtoMember(13, IsRequired = false)] 
		public  int maxTotalCap;
public ProtoCappedItemInventory()
{
}
}
