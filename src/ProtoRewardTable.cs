/*
 * Per-player-level tables: one pairs items with coefficients that scale a base reward amount, the
 * other gives a count range. Every ProtoBuf member is marked required.
 */
using ProtoBuf;
using UnityEngine;

// Reward pools with per player level amount coefficients.

[ProtoContract]
public class ProtoRewardTable
{
	[ProtoMember(1, IsRequired = true)]
	public int playerLevel;

	[ProtoMember(2, IsRequired = true)]
	public ProtoItemAmountCoeff[] rewards { get; set; }
}

[ProtoContract]
public class ProtoItemAmountCoeff
{
	[ProtoMember(1, IsRequired = true), ProtoIdReference(typeof(ProtoItem))]
	public string item;

	[ProtoMember(2, IsRequired = true)]
	public float amountCoeff;

	public int GetAmount(int amount)
	{
		// Multiplies, then rounds to the nearest integer; halves go to the even neighbour, so 10 ×
		// 1.25 = 12.5 gives 12.
		return Mathf.RoundToInt(amount * amountCoeff);
	}
}

[ProtoContract]
public class ProtoCountTable
{
	[ProtoMember(1, IsRequired = true)]
	public int playerLevel;

	[ProtoMember(2, IsRequired = true)]
	public int minCount { get; set; }

	[ProtoMember(3, IsRequired = true)]
	public int maxCount { get; set; }
}
