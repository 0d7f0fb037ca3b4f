using ProtoBuf;

/// <summary>
/// The sequences the sequence manager knows, by id, in the order it checks them.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(129, typeof(ProtoData))]
public class ProtoSequenceManager : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string[] sequences;

	/// <summary>
	/// The sequence record of the index-th id.
	/// </summary>
	public ProtoSequence this[int index]
	{
		get { return SVProtoDatabase.GetDataByTypeAndId<ProtoSequence>(sequences[index]); }
	}
}
