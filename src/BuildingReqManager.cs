/*
 * Tracks, for each string key, whether a buildable's unlock prerequisite and item costs are
 * currently met, and tells subscribed handlers when that boolean changes. Callers subscribe with
 * AddRequirementWithKey, which creates the key's tracker on first use and at once reports its
 * cached value. A coroutine started in OnEnable re-evaluates trackers about one per frame in turn
 * and drops trackers that have no handlers left. All subscribers using the same key share one
 * tracker.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BuildingReqManager : MonoBehaviour
{
	public static BuildingReqManager Instance { get { return SVSingleton<BuildingReqManager>.Get(); } }

	public delegate void RequirementValueChangedHandler(string key, bool value);

	/// <summary>
	/// One tracker per key; CheckRequirements walks this list by index and removes entries from it.
	/// </summary>
	private List<RequirementTracker> _trackers;

    private void Awake()
    {
		_trackers = new List<RequirementTracker>();
    }

	private void OnEnable()
	{
		StartCoroutine(CheckRequirements());
	}

	/// <summary>
	/// Linear search that stops at the first matching key; on no match it returns false with
	/// tracker left null.
	/// </summary>
	private bool TryGetTracker(string key, out RequirementTracker tracker)
	{
		tracker = null;
		for (int i = 0; i < _trackers.Count; i++)
		{
			if (_trackers[i].key == key)
			{
				tracker = _trackers[i];
				break;
			}
		}
		return (tracker != null);
	}

	public void AddRequirementWithKey(string key, IProtoBuildable requirement, RequirementValueChangedHandler handler)
	{
		RequirementTracker tracker = null;
		// If the key already exists, the requirement passed here is ignored and the first one
		// registered for that key is kept.
		if (!TryGetTracker(key, out tracker))
		{
			tracker = new RequirementTracker(key, requirement);
			_trackers.Add(tracker);
		}

		tracker.requirementValueChangedHandlers.Add(handler);

		// A new tracker starts with lastValue false, so a new key reports false here until the
		// coroutine first evaluates it.
		handler.Invoke(key, tracker.lastValue);
	}

	/// <summary>
	/// Removing the last handler leaves the tracker in place; CheckRequirements drops it when it
	/// next reaches it.
	/// </summary>
	public void RemoveRequirementWithKey(string key, RequirementValueChangedHandler handler)
	{
		RequirementTracker tracker = null;
		if (TryGetTracker(key, out tracker))
		{
			tracker.requirementValueChangedHandlers.Remove(handler);
		}
	}

	private IEnumerator CheckRequirements()
	{
		// First delay a frame to give a chance for component and handlers to get setup
		yield return new WaitForEndOfFrame();

		int i = 0;
		int end = 0;
		while (true)
		{
			// Example with 3 trackers: successive frames visit index 0, 1, 2, then i wraps to 0.
			end = i + 1;	// update about 1 per frame
			while (i < _trackers.Count && i < end)
			{
				RequirementTracker tracker = _trackers[i];
				if (tracker.requirementValueChangedHandlers.Count > 0)
				{
					tracker.Update();
				}
				else
				{
					// The decrement and increment leave i on the same index, and because i is
					// still below end, the tracker that shifted into this slot is handled in the
					// same frame.
					_trackers.RemoveAt(i);
					i--;	// Account for the element that just got removed
				}
				i++;
			}

			if (i >= _trackers.Count)
			{
				i = 0;
				end = 0;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	private class RequirementTracker
	{
		public string key;
		public IProtoBuildable requirement;
		public List<RequirementValueChangedHandler> requirementValueChangedHandlers;
		public bool lastValue;

		public RequirementTracker(string key, IProtoBuildable requirement)
		{
			this.key = key;
			this.requirement = requirement;
			requirementValueChangedHandlers = new List<RequirementValueChangedHandler>();
			lastValue = false;
		}

		public void Update()
		{
			// With no investmentData, nothing is checked and the result is true.
			bool metAllRequirements = true;
			if (requirement.investmentData != null)
			{
				if (requirement.investmentData.unlockPreReq != null)
				{
					metAllRequirements = requirement.investmentData.unlockPreReq.Met(true);
				}

				// The &= keeps a failed prerequisite false even when the costs pass.
				metAllRequirements &= InventoryHelper.CheckItems(requirement.investmentData.costs);
			}

			// Handlers run only on a change, not on every evaluation.
			if (metAllRequirements != lastValue)
			{
				lastValue = metAllRequirements;
				CallHandlers();
			}
		}

		public void CallHandlers()
		{
			// Cache count because handlers can un-subscribe (remove from list) during the loop
			// This will miss changes in value that would occur if we remove handlers as we go.
			int count = requirementValueChangedHandlers.Count;

			// Going backwards means a handler that removes itself only shifts entries that have
			// already been called.
			for (int i = count - 1; i >= 0; i--)
			{
				requirementValueChangedHandlers[i].Invoke(key, lastValue);
			}
		}
	}
}
