/*
 * Defines protobuf-net message contracts for data records, each extending ProtoData with its own
 * numbered fields. Numbering starts at 2 in every class, so these members leave tag 1 unused.
 * Tags, not property names, identify fields in serialized bytes, so renumbering one breaks reading
 * data already written.
 */
using System.Collections.Generic;
using ProtoBuf;

[ProtoBuf.ProtoContract]
public class ProtoEosExperiment : ProtoData {
    [ProtoMember(2, IsRequired = false)]
    public string defaultValue { get; set; }
}

[ProtoBuf.ProtoContract]
public class ProtoLanguage : ProtoData {
    [ProtoMember(2, IsRequired=false)]
    public byte[] data { get; set; }
}

[ProtoBuf.ProtoContract]
public class ProtoLevel : ProtoData, IProtoLevel, IProto, IProtoData {
    [ProtoMember(2, IsRequired=false)]
    public int level { get; set; }
    [ProtoMember(3, IsRequired=false)]
    public int xpRequirement { get; set; }
}

[ProtoSkipOverrideCodeGen, ProtoContract]
public class ProtoMapZone : ProtoData {
    [ProtoMember(2, IsRequired = false)]
    public string sceneFileName { get; set; }
    [ProtoMember(3, IsRequired = false)]
    public string sceneRootNode { get; set; }
    [ProtoMember(4, IsRequired=false)]
    public bool isActive { get; set; }
    [ProtoMember(5, IsRequired=false)]
    public int xTileOrigin { get; set; }
    [ProtoMember(6, IsRequired=false)]
    public int yTileOrigin { get; set; }
    [ProtoMember(7, IsRequired = false)]
    public int tilesX { get; set; }
    [ProtoMember(8, IsRequired = false)]
    public int tilesY { get; set; }
    [ProtoMember(9, IsRequired=false)]
    public Dictionary<string, byte[]> content { get; set; }
    [ProtoMember(10, IsRequired = false)]
    public bool isEverything { get; set; }
}

[ProtoContract]
public class ProtoMapObstruction : ProtoData {
    /// <summary>
    /// Both coordinate arrays are marked required, unlike every other member in this file.
    /// </summary>
    [ProtoMember(2, IsRequired = true)]
    public int[] xcoords { get; set; }
    [ProtoMember(3, IsRequired = true)]
    public int[] ycoords { get; set; }
}
