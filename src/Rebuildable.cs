using UnityEngine;
using System;

using Wellezo.Core.Util;

/// <summary>
/// Forwards every IRebuildable member to the connected Interface. Access is unchecked, so callers
/// test IsValid first where no connection may exist.
/// </summary>
[Serializable]
public class Rebuildable : SVInterfaceComponent<IRebuildable>, IRebuildable
{
	public Rebuildable() { }
	public Rebuildable(IRebuildable connection) : base(connection) { }

	#region IRebuildable functions and properties

	/// <summary>
	/// The cost of rebuilding this IRebuilding object
	/// </summary>
	public ProtoItemAmount[] RebuildCosts { get { return Interface.RebuildCosts; } }

	/// <summary>
	/// How much time is left to rebuild this IRebuilding object
	/// </summary>
	public int RebuildTimeLeft { get { return Interface.RebuildTimeLeft; } }

	/// <summary>
	/// Total time to rebuild this IRebuilding object
	/// </summary>
	public int RebuildTime { get { return Interface.RebuildTime; } }

	/// <summary>
	/// Can this IRebuilding object be rebuilt
	/// </summary>
	public bool CanRebuild()
	{
		return Interface.CanRebuild();
	}

	/// <summary>
	/// Is this IRebuilding object currently rebuilding
	/// </summary>
	public bool IsRebuilding()
	{
		return Interface.IsRebuilding();
	}

	/// <summary>
	/// Start the rebuild for this IRebuilding object
	/// </summary>
	public void Rebuild()
	{
		Interface.Rebuild();
	}

	/// <summary>
	/// Rush the rebuilding for this IRebuilding
	/// </summary>
	public void Rush()
	{
		Interface.Rush();
	}

	#endregion
}
