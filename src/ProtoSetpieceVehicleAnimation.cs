/*
 * Vehicle part of a setpiece: the vehicle id, how long it idles, and an optional destination name.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(180,typeof(ProtoData))]
[System.Serializable]
[ProtoContract()]

public class ProtoSetpieceVehicleAnimation: ProtoData
{ [ProtoMember(1, IsRequired = true)] 
		public  string vehicleId;
 [ProtoMember(2, IsRequired = true)] 
		public  float vehicleIdleDuration;
 [ProtoMember(3, IsRequired = false)] 
		public  string vehicleDestinationName;
public ProtoSetpieceVehicleAnimation()
{
}
}
