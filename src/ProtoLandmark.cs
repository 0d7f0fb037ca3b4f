/*
 * Landmark decoration definition that always reports using a builder, fixes its group name to
 * "landmark", and adds optional boost cost, duration and effectiveness. The copy constructor
 * builds a new investment record from the source's and then copies the boost fields, and Clone
 * calls it so that copies keep the landmark type.
 */
using ProtoBuf;
using UnityEngine;

[ProtoContract]
[ProtoDerivedFromData(197, typeof(ProtoDecoration))]
public class ProtoLandmark : ProtoDecoration
{
    [ProtoMember(21, IsRequired = false)]
    public override bool usesBuilder {
        get
        {
            return true;
        }
        // The setter discards incoming values, so a deserialized member 21 never changes the
        // getter's true.
        set
        {
        }
    }

    public override string groupName {
        get
        {
            return "landmark";
        }
        set
        {
            Debug.LogError("' Set ' operation not support for ProtoLandmark.groupName on " + id);
        }
    }

    [ProtoMember(40, IsRequired = false)]
    public ProtoItemAmount boostCost { get; set; }

    [ProtoMember(41, IsRequired = false)]
    public int boostDuration { get; set; }

    [ProtoMember(42, IsRequired = false)]
    public float boostEffectiveness { get; set; }

    public ProtoLandmark()
    {
    }

    public ProtoLandmark(ProtoLandmark source):base(source)
    {
        this.investmentData = new ProtoInvestment(source.investmentData);
        this.boostCost = source.boostCost;
        this.boostDuration = source.boostDuration;
        this.boostEffectiveness = source.boostEffectiveness;
    }

    public override ProtoBuilding Clone()
    {
        return new ProtoLandmark(this);
    }
}
