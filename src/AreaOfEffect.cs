using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One area-of-effect source standing in the city: the building that gives it and its data. A
/// local effect keeps the buildings it now reaches (its targets); a global effect (hearts,
/// building timers, franchise coins) reaches the whole city and keeps none.
/// </summary>
public class AreaOfEffect
{
	private readonly SVObstruction _source;
	private readonly ProtoAreaOfEffect _data;
	private readonly HashSet<SVObstruction> _targets = new HashSet<SVObstruction>();

	public AreaOfEffect(ProtoAreaOfEffect data, SVObstruction source)
	{
		_data = data;
		_source = source;
	}

	public SVObstruction Source
	{
		get { return _source; }
	}

	public ProtoAreaOfEffect Data
	{
		get { return _data; }
	}

	public AreaOfEffectType aoeType
	{
		get { return _data != null ? _data.aoeType : AreaOfEffectType.Unknown; }
	}

	public float effectiveness
	{
		get { return _data != null ? _data.effectiveness : 0f; }
	}

	/// <summary>
	/// The buildings this effect now reaches (local effects only).
	/// </summary>
	public HashSet<SVObstruction> Targets
	{
		get { return _targets; }
	}

	public bool IsGlobal
	{
		get { return IsGlobalType(aoeType); }
	}

	/// <summary>
	/// Types whose bonus is summed over the whole city rather than given to the cells around.
	/// </summary>
	public static bool IsGlobalType(AreaOfEffectType type)
	{
		return type == AreaOfEffectType.HEARTS
			|| type == AreaOfEffectType.BUILDING_TIMER
			|| type == AreaOfEffectType.FRANCHISE_COINS;
	}
}
