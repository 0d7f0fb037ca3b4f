using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the world entities built from one record id, for sequence effects.
/// </summary>
public class ProtoIDFinder : TargetFinder, IGameObjectFinder
{
	[SerializeField]
	protected string _protoId = string.Empty;

	public override bool ValidateFinder()
	{
		bool valid = base.ValidateFinder();
		if (string.IsNullOrEmpty(_protoId) || SVProtoDatabase.GetDataByTypeAndId<ProtoData>(_protoId) == null)
		{
			Debug.LogError("ProtoIDFinder: no record with id " + _protoId);
			valid = false;
		}
		return valid;
	}

	public bool TryGetTarget(out GameObject target)
	{
		target = null;
		List<GameObject> all;
		if (TryGetTargetAll(out all))
		{
			target = all[0];
		}
		return target != null;
	}

	/// <summary>
	/// Every entity in the world built from the record; false when there is none.
	/// </summary>
	public bool TryGetTargetAll(out List<GameObject> targets)
	{
		targets = new List<GameObject>();
		HashSet<GameObject> entities = SVEntitiesManager.GetWorldEntitiesByProtoId(_protoId);
		if (entities != null)
		{
			targets.AddRange(entities);
		}
		return targets.Count > 0;
	}
}
