/*
 * Inventory upgrade step: it names the inventory to enlarge and how much to add, and carries a
 * level, a next level id and investment data alongside the buildable and upgradeable interfaces it
 * declares.
 */
using ProtoBuf;
using UnityEngine;
[ProtoDerivedFromData(172,typeof(ProtoData))]
[ProtoContract()]

public class ProtoInventoryUpgrade: ProtoData, IProtoBuildable, IProtoUpgradeable
{ [ProtoIdReferenceValidator()]
[ProtoMember(1, IsRequired = true)] 
		public  string inventoryName;
 [ProtoMember(2, IsRequired = true)] 
		public  int inventorySizeIncrease;
public ProtoInventoryUpgrade()
{
}

[ProtoMember(3, IsRequired = true)]
	     public int level { get; set; }
[ProtoMember(4, IsRequired = false)]
	     public string nextLevelId { get; set; }
[ProtoMember(5, IsRequired = false)]
	     public ProtoInvestment investmentData { get; set; }
	/// <summary>
	/// Both flags always read false; setting either one only logs an error with the id.
	/// </summary>
	public bool removable { get{return false;} set{Debug.LogError("\' Set \' operation not support for ProtoInventoryUpgrade.removable on " + id);} }
	public bool usesBuilder { get{return false;} set{Debug.LogError("\' Set \' operation not support for ProtoInventoryUpgrade.usesBuilder on " + id);} }

}
