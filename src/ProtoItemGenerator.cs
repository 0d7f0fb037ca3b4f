/*
 * Item generator settings: which inventory item it produces, with 1 item per generation and 60
 * seconds between generations unless the data says otherwise.
 */
using ProtoBuf;
[ProtoDerivedFromData(169,typeof(ProtoData))]
[ProtoContract()]

public class ProtoItemGenerator: ProtoData
{ [ProtoIdReferenceValidator(typeof(ProtoInventoryItem), false)]
[ProtoMember(1, IsRequired = false)] 
		public  string generatedItem;
 [ProtoMember(2, IsRequired = false)] 
		public  int amountPerGeneration = 1;
 [ProtoMember(3, IsRequired = false)] 
		public  long secondsBetweenGeneration = 60;
public ProtoItemGenerator()
{
}
}
