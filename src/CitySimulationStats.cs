using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// What the city simulator did, session by session: each action it performed or that failed,
/// counted by action type, and the player's level, coins and population at the end. A session
/// runs from OnSessionStart to OnSessionOver; closing one logs its summary line.
/// </summary>
public class CitySimulationStats
{
	private static CitySimulationStats _instance;

	private readonly Dictionary<ActionType, int> _failed = new Dictionary<ActionType, int>();
	private readonly Dictionary<ActionType, int> _sessionPerformed = new Dictionary<ActionType, int>();
	private bool _inSession;
	private int _sessionCount;

	public static CitySimulationStats Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CitySimulationStats();
			}
			return _instance;
		}
	}

	private CitySimulationStats()
	{
		CitySimulationManager.OnSimulationActionPerformed += HandleActionPerformed;
		CitySimulationManager.OnSimulationActionFailed += HandleActionFailed;
	}

	public void OnSessionStart()
	{
		if (_inSession)
		{
			return;
		}
		_inSession = true;
		_sessionCount++;
		_sessionPerformed.Clear();
	}

	public void OnSessionOver()
	{
		if (!_inSession)
		{
			return;
		}
		_inSession = false;

		StringBuilder line = new StringBuilder();
		line.Append("CitySimulation session ").Append(_sessionCount).Append(':');
		List<ActionType> types = new List<ActionType>(_sessionPerformed.Keys);
		types.Sort();
		foreach (ActionType type in types)
		{
			line.Append(' ').Append(type).Append('=').Append(_sessionPerformed[type]);
		}
		if (types.Count == 0)
		{
			line.Append(" no actions");
		}
		int failed = 0;
		foreach (int count in _failed.Values)
		{
			failed += count;
		}
		line.Append(" | failed ").Append(failed).Append(" in all");
		try
		{
			line.Append(" | level ").Append(SVLevelManager.Instance.Level);
			line.Append(" coins ").Append(InventoryHelper.GetItemCount(InventoryHelper.COINS_ITEM_NAME));
			line.Append(" population ").Append(InventoryHelper.GetItemCount("Population"));
		}
		catch (Exception)
		{
			// No city loaded to read from.
		}
		Debug.Log(line.ToString());
	}

	private void HandleActionPerformed(CitySimulationAction action)
	{
		Count(_sessionPerformed, action.actionType);
	}

	private void HandleActionFailed(CitySimulationAction action)
	{
		Count(_failed, action.actionType);
	}

	private static void Count(Dictionary<ActionType, int> counts, ActionType type)
	{
		int count;
		counts.TryGetValue(type, out count);
		counts[type] = count + 1;
	}
}
