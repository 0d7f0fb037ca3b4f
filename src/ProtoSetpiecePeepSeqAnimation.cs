/*
 * Serializable description of a peep's animated sequence at a setpiece: archetype and prefab,
 * animation mapping names with optional durations, optional VFX and transition animation, street
 * entry and exit flags, spawn locators and fade flags. It implements IProtoPeepIntroOutro and
 * exposes startLocator, taken from the spawn locator list.
 */
using System;
using ProtoBuf;
using UnityEngine;

[Serializable]
[ProtoContract]
[ProtoDerivedFromData(198, typeof(ProtoData))]
public class ProtoSetpiecePeepSeqAnimation : ProtoData, IProtoPeepIntroOutro
{
    [ProtoMember(1, IsRequired = true)]
    public string peepArchetype { get; set; }

    [ProtoMember(2, IsRequired = true)]
    public string peepPrefabName { get; set; }

    [ProtoMember(3, IsRequired = true)]
    public string[] peepAnimationMappingNames;

    [ProtoMember(4, IsRequired = false)]
    public float[] peepAnimationDurations;

    [ProtoMember(9, IsRequired = false)]
    public string peepVfx;

    [ProtoMember(10, IsRequired = false)]
    public string peepVfxAttachPoint;

    [ProtoMember(13, IsRequired = false)]
    public string peepTransitionAnimation;

    [ProtoMember(11, IsRequired = false)]
    public bool fromStreet { get; set; }

    [ProtoMember(12, IsRequired = false)]
    public bool toStreet { get; set; }

    [ProtoMember(5, IsRequired = true)]
    public string[] peepSpawnLocatorNames;

    public string startLocator
    {
        get
        {
            // Yields null when the locator array is missing or empty; for example, {"A","B"} gives
            // "A".
            return (peepSpawnLocatorNames != null && peepSpawnLocatorNames.Length > 0) ? peepSpawnLocatorNames[0] : null;
        }
    }

    [ProtoMember(7, IsRequired = true)]
    public bool fadesIn { get; set; }

    [ProtoMember(8, IsRequired = true)]
    public bool fadesOut { get; set; }
}
