using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The city's performance level ("defcon"): how many peeps and cars walk and drive, which effects
/// show, the quality level and whether meshes are merged. A higher level shows more.
///
/// The level is the one the game data gives the device model (ProtoDefconDevice, by the model's
/// name), else DEFAULT_DEFCON; battery saver mode, kept in the player's prefs, drops it to
/// MIN_DEFCON. The values of a level are the ProtoDefconValues entry "defcon" + level; a level
/// without an entry shows everything. Listeners registered with RegisterDefconChangedHandler hear
/// each change of level.
/// </summary>
public class CityDefconManager : MonoBehaviourSingleton<CityDefconManager>
{
	public const int MIN_DEFCON = 1;
	public const int DEFAULT_DEFCON = 3;
	public const string DEFCON_VALUES_PREFIX = "defcon";
	private const string BATTERY_SAVER_PREF = "BatterySaverMode";

	private int _defcon = -1;
	private ProtoDefconValues _values;
	private Action<int> _defconChanged;

	public static CityDefconManager Instance
	{
		get { return Singleton; }
	}

	public static bool GetBatterySaverMode()
	{
		return PlayerPrefs.GetInt(BATTERY_SAVER_PREF, 0) == 1;
	}

	/// <summary>
	/// Stores the mode and moves to the level it gives, telling the listeners when it changed.
	/// </summary>
	public void SetBatterySaverMode(bool enabled)
	{
		PlayerPrefs.SetInt(BATTERY_SAVER_PREF, enabled ? 1 : 0);
		PlayerPrefs.Save();
		UpdateDefcon();
	}

	/// <summary>
	/// Whether the level shows effects (vehicle and peep fades and the like).
	/// </summary>
	public static bool AreEffectsShown()
	{
		return Instance.GetCityDefconValues().showEffects;
	}

	public int GetDefcon()
	{
		if (_defcon < 0)
		{
			UpdateDefcon();
		}
		return _defcon;
	}

	public ProtoDefconValues GetCityDefconValues()
	{
		if (_values == null)
		{
			UpdateDefcon();
		}
		return _values;
	}

	/// <summary>
	/// The value capped by the level's limit (the smaller of the two).
	/// </summary>
	public T GetDefconLimitedValue<T>(T value, T limit) where T : IComparable<T>
	{
		return value.CompareTo(limit) > 0 ? limit : value;
	}

	public void RegisterDefconChangedHandler(Action<int> handler)
	{
		_defconChanged -= handler;
		_defconChanged += handler;
	}

	public void UnregisterDefconChangedHandler(Action<int> handler)
	{
		_defconChanged -= handler;
	}

	private int GetDeviceDefcon()
	{
		ProtoDefconDevice device = null;
		try
		{
			device = SVProtoDatabase.GetDataByTypeAndId<ProtoDefconDevice>(SystemInfo.deviceModel);
		}
		catch (Exception)
		{
			// No game data loaded yet.
		}
		return device != null && device.defconLevel > 0 ? device.defconLevel : DEFAULT_DEFCON;
	}

	private static ProtoDefconValues GetValuesForLevel(int level)
	{
		ProtoDefconValues values = null;
		try
		{
			values = SVProtoDatabase.GetDataByTypeAndId<ProtoDefconValues>(DEFCON_VALUES_PREFIX + level);
		}
		catch (Exception)
		{
			// No game data loaded yet.
		}
		if (values == null)
		{
			values = new ProtoDefconValues();
			values.numPeeps = int.MaxValue;
			values.numCars = int.MaxValue;
			values.numTrees = int.MaxValue;
			values.showVignette = true;
			values.showFog = true;
			values.showClouds = true;
			values.showEffects = true;
			values.showDOF = true;
			values.shaderLOD = int.MaxValue;
			values.qualitySetting = QualitySettings.GetQualityLevel();
			values.zoomLimitFactor = 1f;
			values.fovFactor = 1f;
			values.cameraRotateLimitFactor = 1f;
			values.meshMergeEnabled = true;
		}
		return values;
	}

	private void UpdateDefcon()
	{
		int level = GetBatterySaverMode() ? MIN_DEFCON : GetDeviceDefcon();
		bool changed = level != _defcon;
		_defcon = level;
		_values = GetValuesForLevel(level);
		if (changed && _defconChanged != null)
		{
			_defconChanged(level);
		}
	}
}
