/*
 * Weighted guild event table entry describing a task: its duration in seconds, its point value and
 * a required goal task.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(186,typeof(ProtoGuildWeightedTable))]
[System.Serializable]
[ProtoContract()]

public class ProtoGuildEventTask: ProtoGuildWeightedTable
{ [ProtoMember(2, IsRequired = false)] 
		public  int durationSeconds;
 [ProtoMember(3, IsRequired = false)] 
		public  int points;
 [ProtoMember(4, IsRequired = true)] 
		public  ProtoGoalTask goalTask;
public ProtoGuildEventTask()
{
}
}
