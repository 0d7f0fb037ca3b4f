/*
 * Item inventory data listing the item amounts it starts with.
 */
using ProtoBuf;
[ProtoDerivedFromData(170,typeof(ProtoData))]
[ProtoContract()]

public class ProtoItemInventory: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  ProtoItemAmount[] initialValues;
public ProtoItemInventory()
{
}
}
