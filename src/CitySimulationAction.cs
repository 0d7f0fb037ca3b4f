using System;
using UnityEngine;

/// <summary>
/// One thing the city simulation could do next. Strategies rank the candidates through sortValue
/// and then sortTieBreaker (actions compare by these, lowest first) and look at whether each can
/// be afforded; Execute carries the action out and tells whether it worked, and a failed action
/// records why in failReason.
/// </summary>
public abstract class CitySimulationAction : IComparable<CitySimulationAction>
{
	public ActionType actionType = ActionType.Invalid;
	public bool canAfford;
	public bool overBankCap;
	public bool costsHearts;
	public ActionFailure failReason = ActionFailure.None;
	public int sortValue;
	public int sortTieBreaker;

	/// <summary>The entity the action works on; null for actions on the whole city.</summary>
	protected ISimulationEntity targetObject;

	protected CitySimulationAction()
	{
	}

	protected CitySimulationAction(ISimulationEntity targetObject)
	{
		this.targetObject = targetObject;
	}

	public abstract bool Execute();

	/// <summary>
	/// Carries out the target's own simulation step; false when there is no target.
	/// </summary>
	protected bool ExecuteTargetStep()
	{
		if (targetObject == null)
		{
			return false;
		}
		targetObject.SimulationExecuteAction();
		return true;
	}

	public int CompareTo(CitySimulationAction other)
	{
		if (other == null)
		{
			return 1;
		}
		int result = sortValue.CompareTo(other.sortValue);
		return result != 0 ? result : sortTieBreaker.CompareTo(other.sortTieBreaker);
	}

	/// <summary>The name of the target's game object, or "none".</summary>
	protected string TargetName
	{
		get
		{
			Component component = targetObject as Component;
			return component != null ? component.gameObject.name : "none";
		}
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, TargetName);
	}
}
