using ProtoBuf;

/// <summary>
/// One prerequisite: a kind, the id of what it names (building, goal, project or sequence) and a
/// count (player level, population, number of buildings or completions).
/// </summary>
[ProtoContract]
public class ProtoPreReqInfo : IProtoRequirement
{
	[ProtoMember(1, IsRequired = false)]
	public PreReqKind kind;

	[ProtoMember(2, IsRequired = false)]
	public string id;

	[ProtoMember(3, IsRequired = false)]
	public int count;

	public ProtoPreReqInfo()
	{
	}

	/// <summary>
	/// A null source gives an empty Level prerequisite of 0, which is always met.
	/// </summary>
	public ProtoPreReqInfo(ProtoPreReqInfo source)
	{
		if (source != null)
		{
			this.kind = source.kind;
			this.id = source.id;
			this.count = source.count;
		}
	}

	public PreReqKind Kind
	{
		get { return kind; }
	}

	public string Id
	{
		get { return id; }
	}

	public int Count
	{
		get { return count; }
	}

	/// <summary>
	/// The item name key of the record the id names ("X_name", or its own key for localized
	/// records such as buildings).
	/// </summary>
	public string itemsKey
	{
		get
		{
			IProtoLocalized localized = SVProtoDatabase.GetDataByTypeAndId<IProtoLocalized>(id);
			return localized != null ? localized.itemsKey : id + "_name";
		}
	}

	public bool Met(bool includeStored = false)
	{
		switch (kind)
		{
		case PreReqKind.Level:
		case PreReqKind.PlayerLevel:
			return SVLevelManager.Instance.Level >= count;
		case PreReqKind.Population:
			return InventoryHelper.GetItemCount("Population") >= count;
		case PreReqKind.Building:
		{
			int owned = GameExpression.GetWorldIdCount(id);
			if (includeStored)
			{
				owned += BuildingStorageManager.Instance.GetNumStoredBuildingsById(id, true);
			}
			return owned >= count;
		}
		case PreReqKind.Goal:
			return GoalsManager.Instance.IsGoalComplete(id);
		case PreReqKind.Project:
			// A finished project leaves its flag set.
			return FlagsHelper.IsFlagSet(id);
		case PreReqKind.Sequence:
			return SVSequenceManager.SequenceCompletionCount(id) >= System.Math.Max(1, count);
		default:
			// ComingSoon is never met.
			return false;
		}
	}

	public bool NotMet(bool includeStored = false)
	{
		return !Met(includeStored);
	}

	public override string ToString()
	{
		return string.Format("{0} {1} x{2}", kind, id, count);
	}
}
