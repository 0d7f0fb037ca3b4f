using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the pick templates by name and the current pick mode (what the player is choosing, e.g.
/// a house for a specialist), and tells every PickDisplay to check its picks again when the mode
/// changes. Picks that belong to no PickDisplay (city project picks) are kept too, and hidden while
/// the mode is not DEFAULT.
/// </summary>
public class PickDisplayManager : MonoBehaviour
{
	private static PickDisplayManager _instance;
	private static readonly List<PickDisplay> _displays = new List<PickDisplay>();

	/// <summary>
	/// The pick templates; GetPickDataByName hands out copies.
	/// </summary>
	public List<PickData> pickDatas = new List<PickData>();

	private readonly List<SVGuitarPick> _unregisteredPicks = new List<SVGuitarPick>();

	public static PickDisplayManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<PickDisplayManager>();
			}
			return _instance;
		}
	}

	public PickDisplay.MODE Mode { get; private set; }

	private void Awake()
	{
		if (_instance == null || _instance == this)
		{
			_instance = this;
		}
		Mode = PickDisplay.MODE.DEFAULT;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	internal static void Register(PickDisplay display)
	{
		if (!_displays.Contains(display))
		{
			_displays.Add(display);
		}
	}

	internal static void Unregister(PickDisplay display)
	{
		_displays.Remove(display);
	}

	/// <summary>
	/// A copy of the template of that name (sharing its pick prefab), for the caller to spawn
	/// from and fill in; null (logged) when there is none.
	/// </summary>
	public PickData GetPickDataByName(string dataName)
	{
		foreach (PickData data in pickDatas)
		{
			if (data != null && data.name == dataName)
			{
				PickData copy = data.CopyData(true);
				copy.requiresManualActivation = data.requiresManualActivation;
				copy.visitEnabled = data.visitEnabled;
				return copy;
			}
		}
		Debug.LogError("PickDisplayManager: no pick data named " + dataName);
		return null;
	}

	/// <summary>
	/// Height over a building at which picks float.
	/// </summary>
	public float GetStandardPickOffset()
	{
		return SVGuitarPickManager.STANDARD_PICK_HEIGHT;
	}

	public void SetPickMode(PickDisplay.MODE mode)
	{
		if (Mode != mode)
		{
			Mode = mode;
			UpdatePickDisplays();
		}
	}

	public void ResetPickMode()
	{
		SetPickMode(PickDisplay.MODE.DEFAULT);
	}

	/// <summary>
	/// Every display checks its picks again; free picks show only in the DEFAULT mode.
	/// </summary>
	public void UpdatePickDisplays()
	{
		foreach (PickDisplay display in _displays.ToArray())
		{
			if (display != null)
			{
				display.UpdatePickShown(false);
			}
		}
		bool showFree = Mode == PickDisplay.MODE.DEFAULT;
		for (int i = _unregisteredPicks.Count - 1; i >= 0; i--)
		{
			SVGuitarPick pick = _unregisteredPicks[i];
			if (pick == null)
			{
				_unregisteredPicks.RemoveAt(i);
			}
			else if (!showFree && pick.gameObject.activeSelf)
			{
				pick.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Every display raises its picks' update events, then checks them again.
	/// </summary>
	public void RaisePickUpdates()
	{
		foreach (PickDisplay display in _displays.ToArray())
		{
			if (display != null)
			{
				display.RaisePickUpdates();
				display.UpdatePickShown(false);
			}
		}
	}

	public void AddUnregisteredPick(SVGuitarPick pick)
	{
		if (pick != null && !_unregisteredPicks.Contains(pick))
		{
			_unregisteredPicks.Add(pick);
		}
	}

	public void RemoveUnregisteredPick(SVGuitarPick pick)
	{
		_unregisteredPicks.Remove(pick);
	}
}
