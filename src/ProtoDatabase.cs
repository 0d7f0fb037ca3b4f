/*
 * Protobuf-net contract that serializes a string-keyed map of ProtoData values as member 1.
 */
using System.Collections.Generic;
using ProtoBuf;


[ProtoContract(Name = @"ProtoDatabase")]
public class ProtoDatabase
{

  [ProtoMember(1, IsRequired = false)]
      public Dictionary<string, ProtoData> datas;
}
