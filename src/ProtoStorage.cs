/*
 * Defines storage building data: an upgradeable building that grants resources, can grant up to a
 * cap and carries an area of effect. Its copy constructor extends the upgradeable-building copy,
 * and Clone routes through it so callers get a ProtoStorage.
 */
using ProtoBuf;
using UnityEngine;

[ProtoDerivedFromData(107, typeof(ProtoUpgradeableBuilding))]
[ProtoContract]
public class ProtoStorage : ProtoUpgradeableBuilding, IProtoAreaOfEffect, IProtoResourceGranter
{
	[ProtoMember(31, IsRequired = true)]
    [ProtoGrantedResourcesValidator]
    public ProtoItemAmount[] grantedResources
    {
        get;
        set;
    }
    /// <summary>
    /// Serialized for each storage, unlike houses, where this value is fixed at false.
    /// </summary>
    [ProtoMember(32, IsRequired = false)]
    public bool grantToCap { 
        get; 
        set;
    }

	[ProtoMember(33, IsRequired = true)]
    [ProtoGrantedResourcesValidator]
    public ProtoItemAmount[] grantedResourcesMax
    {
        get;
        set;
    }

	[ProtoMember(34, IsRequired = false)]
	public ProtoAreaOfEffect areaOfEffect
    {
        get;
        set;
    }

	public override string groupName {
        get {
            return "storage"; 
        }
        set {
            Debug.LogError("' Set ' operation not support for ProtoStorage.groupName on " + this.id);
        }
    }

    /// <summary>
    /// Getter-only override; writes reach the inherited setter, which logs an error.
    /// </summary>
    public override string peepSpawnBehavior {
        get {
            return "storage";
        }
    }

    public ProtoStorage() { }

    public ProtoStorage(ProtoStorage source) : base(source) 
    {
		this.grantedResources = source.grantedResources.Copy();
		this.grantedResourcesMax = source.grantedResourcesMax.Copy();
		this.grantToCap = source.grantToCap;
		// The copy shares the same ProtoAreaOfEffect object with the source; it is not copied.
		this.areaOfEffect = source.areaOfEffect;
	}

	public override ProtoBuilding Clone()
	{
		return new ProtoStorage(this);
	}
}
