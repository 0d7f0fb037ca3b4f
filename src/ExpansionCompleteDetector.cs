using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tells the building's parts (its IExpansionCompleteListeners) about the land expansion the
/// building stands in: on registering, whether that land is complete (or unplayable), and later
/// when it is completed. A tap on a building standing on land still locked goes to that land.
/// </summary>
public class ExpansionCompleteDetector : SVTouchBehavior
{
	private readonly List<IExpansionCompleteListener> _listeners = new List<IExpansionCompleteListener>();

	void Awake()
	{
		ExpansionEntity.ExpansionComplete += HandleExpansionComplete;
	}

	void OnDestroy()
	{
		ExpansionEntity.ExpansionComplete -= HandleExpansionComplete;
	}

	public void RegisterListener(IExpansionCompleteListener listener)
	{
		if (listener == null || _listeners.Contains(listener))
		{
			return;
		}
		_listeners.Add(listener);

		bool unplayable = false;
		bool complete = IsOnCompleteLand(out unplayable);
		if (unplayable)
		{
			listener.InitInUnplayableExpansion();
		}
		else
		{
			listener.InitInExpansion(complete);
		}
	}

	public void DeregisterListener(IExpansionCompleteListener listener)
	{
		_listeners.Remove(listener);
	}

	/// <summary>
	/// True when every expansion under the building is complete (or the board has none).
	/// </summary>
	private bool IsOnCompleteLand(out bool unplayable)
	{
		unplayable = false;
		bool complete = true;
		if (LandExpansionManager.Instance == null)
		{
			return complete;
		}
		foreach (ExpansionEntity expansion in LandExpansionManager.Instance.CoveredLandExpansions(gameObject))
		{
			if (expansion.Unplayable)
			{
				unplayable = true;
			}
			if (!expansion.Complete)
			{
				complete = false;
			}
		}
		return complete;
	}

	private void HandleExpansionComplete(ExpansionEntity completed)
	{
		if (LandExpansionManager.Instance == null || _listeners.Count == 0)
		{
			return;
		}
		bool covers = false;
		foreach (ExpansionEntity expansion in LandExpansionManager.Instance.CoveredLandExpansions(gameObject))
		{
			if (expansion == completed)
			{
				covers = true;
				break;
			}
		}
		bool unplayable;
		if (!covers || !IsOnCompleteLand(out unplayable))
		{
			return;
		}
		foreach (IExpansionCompleteListener listener in new List<IExpansionCompleteListener>(_listeners))
		{
			listener.HandleExpansionComplete();
		}
	}

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (!(gesture is SVTapEvent) || LandExpansionManager.Instance == null || SVVisitModeManager.VisitMode)
		{
			return false;
		}
		foreach (ExpansionEntity expansion in LandExpansionManager.Instance.CoveredLandExpansions(gameObject))
		{
			if (!expansion.Complete && !expansion.Unplayable)
			{
				return expansion.HandleTapOnExpansion(gameObject);
			}
		}
		return false;
	}
}
