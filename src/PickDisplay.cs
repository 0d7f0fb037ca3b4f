using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides which of an object's picks shows. Each PickData says in which pick modes (set on
/// PickDisplayManager) and building states it may show, and may add its own check; of those that
/// may show, the one with the lowest priority value is shown and every other pick is hidden.
/// Several with the same priority and a cycleSeconds take turns. It checks again when its data or
/// state change, when the mode changes, and a few times a second for the data's own checks.
/// </summary>
public class PickDisplay : MonoBehaviour
{
	private const float RECHECK_SECONDS = 0.25f;

	[Flags]
	public enum MODE
	{
		DEFAULT = 1 << 0,
		SELECT_HOUSE = 1 << 1,
		SELECT_BUSINESS = 1 << 2,
		SELECT_DECO = 1 << 3,
		SELECT_CONSTRUCTION = 1 << 4,
		SELECT_FARM = 1 << 5,
		SELECT_ATTRACTION = 1 << 6
	}

	public delegate bool ShowPickCheck(SVGuitarPick pick);

	public delegate void UpdatePickHandler(SVGuitarPick pick);

	/// <summary>
	/// Where picks float over this object, in its space.
	/// </summary>
	public Vector3 Offset = new Vector3(0f, SVGuitarPickManager.STANDARD_PICK_HEIGHT, 0f);

	private readonly List<PickData> _pickDatas = new List<PickData>();
	private BuildingState _state;
	private float _nextCheck;
	private float _cycleStart;

	public BuildingState State
	{
		get { return _state; }
	}

	private void OnEnable()
	{
		PickDisplayManager.Register(this);
	}

	private void OnDisable()
	{
		PickDisplayManager.Unregister(this);
	}

	/// <summary>
	/// The picks float in the UI, not under this object, so they go with it.
	/// </summary>
	private void OnDestroy()
	{
		PickDisplayManager.Unregister(this);
		foreach (PickData data in _pickDatas)
		{
			if (data.pick != null)
			{
				Destroy(data.pick.gameObject);
			}
		}
	}

	private void Update()
	{
		if (Time.time >= _nextCheck)
		{
			UpdatePickShown(false);
		}
	}

	public void AddPickData(PickData data)
	{
		if (data == null || _pickDatas.Contains(data))
		{
			return;
		}
		_pickDatas.Add(data);
		_pickDatas.Sort();
		if (data.pick != null)
		{
			SVUIFollowTarget follow = data.pick.GetComponent<SVUIFollowTarget>();
			if (follow != null && follow.Target == transform)
			{
				follow.WorldOffset = Offset;
			}
		}
		UpdatePickShown(false);
	}

	/// <summary>
	/// Drops the data and destroys its pick.
	/// </summary>
	public void RemovePickData(PickData data)
	{
		if (data == null || !_pickDatas.Remove(data))
		{
			return;
		}
		if (data.pick != null)
		{
			Destroy(data.pick.gameObject);
		}
		UpdatePickShown(false);
	}

	public bool HasPick(string dataName)
	{
		return GetPick(dataName) != null;
	}

	/// <summary>
	/// The data of that name on this display, or null.
	/// </summary>
	public PickData GetPick(string dataName)
	{
		foreach (PickData data in _pickDatas)
		{
			if (data.name == dataName)
			{
				return data;
			}
		}
		return null;
	}

	public void SetStateEnabled(BuildingState state, bool enabled)
	{
		BuildingState newState = enabled ? (_state | state) : (_state & ~state);
		if (newState != _state)
		{
			_state = newState;
			UpdatePickShown(false);
		}
	}

	/// <summary>
	/// Clears the disabled states, then sets the enabled ones.
	/// </summary>
	public void SetEnabledAndDisabledStates(BuildingState enabledStates, BuildingState disabledStates)
	{
		BuildingState newState = (_state & ~disabledStates) | enabledStates;
		if (newState != _state)
		{
			_state = newState;
			UpdatePickShown(false);
		}
	}

	/// <summary>
	/// Shows the pick that should show now and hides the others. With ignoreChecks the data's own
	/// shouldShowPick checks are skipped.
	/// </summary>
	public void UpdatePickShown(bool ignoreChecks = false)
	{
		_nextCheck = Time.time + RECHECK_SECONDS;
		PickDisplayManager manager = PickDisplayManager.Instance;
		MODE mode = manager != null ? manager.Mode : MODE.DEFAULT;

		List<PickData> eligible = new List<PickData>();
		foreach (PickData data in _pickDatas)
		{
			if (data.pick != null && MayShow(data, mode, ignoreChecks))
			{
				if (eligible.Count > 0 && data.priority != eligible[0].priority)
				{
					break;
				}
				eligible.Add(data);
			}
		}

		PickData shown = null;
		if (eligible.Count == 1)
		{
			shown = eligible[0];
		}
		else if (eligible.Count > 1)
		{
			float cycle = eligible[0].cycleSeconds;
			int index = cycle > 0f ? (int)((Time.time - _cycleStart) / cycle) % eligible.Count : 0;
			shown = eligible[index];
		}
		else
		{
			_cycleStart = Time.time;
		}

		foreach (PickData data in _pickDatas)
		{
			if (data.pick == null)
			{
				continue;
			}
			bool show = data == shown;
			if (data.pick.gameObject.activeSelf != show)
			{
				data.pick.gameObject.SetActive(show);
			}
		}
	}

	private bool MayShow(PickData data, MODE mode, bool ignoreChecks)
	{
		if (data.requiresManualActivation)
		{
			return false;
		}
		int index;
		if (!data.IsInMode(mode, out index) || !data.IsInState(_state, index))
		{
			return false;
		}
		if (!ignoreChecks && data.shouldShowPick != null)
		{
			foreach (PickDisplay.ShowPickCheck check in data.shouldShowPick.GetInvocationList())
			{
				if (!check(data.pick))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Raises each data's update event.
	/// </summary>
	internal void RaisePickUpdates()
	{
		foreach (PickData data in _pickDatas.ToArray())
		{
			data.RaiseUpdatePick();
		}
	}
}
