using ProtoBuf;

/// <summary>
/// A list of prerequisites that must all be met. As an IProtoRequirement it reports the first
/// unmet one (or the last one when all are met).
/// </summary>
[ProtoContract]
public class ProtoMultiPreReqInfo : IProtoRequirement
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoPreReqInfo[] infos;

	public ProtoMultiPreReqInfo()
	{
	}

	public ProtoMultiPreReqInfo(ProtoMultiPreReqInfo source)
	{
		if (source.infos != null)
		{
			this.infos = new ProtoPreReqInfo[source.infos.Length];
			for (int i = 0; i < source.infos.Length; i++)
			{
				this.infos[i] = new ProtoPreReqInfo(source.infos[i]);
			}
		}
	}

	/// <summary>
	/// True when every prerequisite is met; an empty list is met.
	/// </summary>
	public bool Met(bool includeStored = false)
	{
		if (infos != null)
		{
			for (int i = 0; i < infos.Length; i++)
			{
				if (infos[i] != null && !infos[i].Met(includeStored))
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool NotMet(bool includeStored = false)
	{
		return !Met(includeStored);
	}

	/// <summary>
	/// The first prerequisite of this kind, or null.
	/// </summary>
	public ProtoPreReqInfo GetByKind(PreReqKind kind)
	{
		if (infos != null)
		{
			for (int i = 0; i < infos.Length; i++)
			{
				if (infos[i] != null && infos[i].kind == kind)
				{
					return infos[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The first prerequisite not met, or the last one when all are met; null for an empty list.
	/// </summary>
	public ProtoPreReqInfo GetFirstUnmetOrLastPreReq()
	{
		if (infos == null || infos.Length == 0)
		{
			return null;
		}
		for (int i = 0; i < infos.Length; i++)
		{
			if (infos[i] != null && !infos[i].Met(true))
			{
				return infos[i];
			}
		}
		return infos[infos.Length - 1];
	}

	private ProtoPreReqInfo Current
	{
		get { return GetFirstUnmetOrLastPreReq() ?? new ProtoPreReqInfo(); }
	}

	public PreReqKind Kind
	{
		get { return Current.Kind; }
	}

	public string Id
	{
		get { return Current.Id; }
	}

	public int Count
	{
		get { return Current.Count; }
	}

	public string itemsKey
	{
		get { return Current.itemsKey; }
	}
}
