using ProtoBuf;

/// <summary>
/// Base of every game data record. A record is stored in the database under its id; subtypes are
/// registered as protobuf-net subtypes of this type through ProtoDerivedFromData, so field 1 (id) is
/// the only field at this level.
/// </summary>
[ProtoContract]
public class ProtoData : IProto, IProtoData
{
	[ProtoMember(1, IsRequired = true)]
	public string id { get; set; }

	public ProtoData()
	{
	}

	/// <summary>
	/// Copy constructor used by the subtypes' own copy constructors; it copies the id.
	/// </summary>
	public ProtoData(ProtoData source)
	{
		this.id = source.id;
	}

	/// <summary>
	/// The id without its level suffix: "Farm_L3" gives "Farm". An id without "_L" followed by
	/// digits is returned unchanged.
	/// </summary>
	public string StripLevelFromProtoID()
	{
		if (string.IsNullOrEmpty(this.id))
		{
			return this.id;
		}
		int levelSplit = this.id.LastIndexOf("_L");
		if (levelSplit < 0 || levelSplit + 2 >= this.id.Length)
		{
			return this.id;
		}
		for (int i = levelSplit + 2; i < this.id.Length; i++)
		{
			if (!char.IsDigit(this.id[i]))
			{
				return this.id;
			}
		}
		return this.id.Substring(0, levelSplit);
	}
}
