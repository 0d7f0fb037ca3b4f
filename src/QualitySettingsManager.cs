/*
 * Keeps a static record of the engine quality level and notifies listeners when it changes. Start
 * reads the engine's current level into CurrentLevel, subscribes to the load-complete event, and
 * registers a defcon handler if that manager exists. OnDestroy unregisters the defcon handler. A
 * defcon change applies the quality value from the current defcon settings straight to the engine.
 * Helpers format device, graphics and quality details into text.
 */
using UnityEngine;
using System.Text;
using System;
using Wellezo.Dravalin;
using Wellezo.Core.Platform;

public class QualitySettingsManager : MonoBehaviour
{
	public delegate void QualitySettingsChangedHandler(CityQualityLevel qualityLevel);
	
	public static event QualitySettingsChangedHandler QualitySettingsChanged;
	
	/// <summary>
	/// Values are cast directly to and from engine quality indices. SIMPLE and GOOD match indices 0
	/// and 1, and -1 marks that no level has been read yet.
	/// </summary>
	public enum CityQualityLevel
	{
		SIMPLE = 0,
		GOOD = 1,
		UNKNOWN = -1
	}
	
	private static bool _showLogs = false;
	
	/// <summary>
	/// Read from the engine on every access; nothing is cached here.
	/// </summary>
	public static int MaxLOD
	{ 
		get { return QualitySettings.maximumLODLevel; }
		private set { return; }
	}
	
	private static CityQualityLevel _currentLevel = CityQualityLevel.UNKNOWN;
	public static CityQualityLevel CurrentLevel
	{ 
		get { return _currentLevel; }
		// A different value is applied to the engine, with expensive changes included, and then
		// QualitySettingsChanged is raised. Assigning the same value does nothing. Because the
		// field starts at UNKNOWN and engine indices are never negative, the first assignment in
		// Start always applies and raises the event.
		private set 
		{
			if( _currentLevel != value )
			{
				_currentLevel = value;
				QualitySettings.SetQualityLevel( (int)_currentLevel, true );
				
				RaiseQualitySettingsChanged( _currentLevel );
				
				if( _showLogs )
				{
				}
			}
		}
	}
	
    private static void RaiseQualitySettingsChanged( CityQualityLevel qualityLevel )
    {
		// The null check skips raising when there are no subscribers.
		if( QualitySettingsChanged != null )
		{
			QualitySettingsChanged( qualityLevel );
		}
    }
	
	// Use this for initialization
	private void Start () 
	{
		_showLogs = true;
		CurrentLevel = (CityQualityLevel)QualitySettings.GetQualityLevel();
		
		// The load-complete subscription is not removed in OnDestroy; only the defcon handler is.
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnGameDidLoad;
		
		if ( CityDefconManager.Instance != null )
        {
			CityDefconManager.Instance.RegisterDefconChangedHandler (HandleOnDefconChanged);
		}
	}
	
	private void OnDestroy()
    {
        if ( CityDefconManager.Instance != null ) 
		{
			CityDefconManager.Instance.UnregisterDefconChangedHandler (HandleOnDefconChanged);
		}
	}
	
	/// <summary>
	/// level is not read. The index comes from the manager's current defcon values and goes to the
	/// engine directly, bypassing CurrentLevel, so no change event is raised and CurrentLevel keeps
	/// its old value.
	/// </summary>
	public void HandleOnDefconChanged (int level)
	{
		ProtoDefconValues defconValues = CityDefconManager.Instance.GetCityDefconValues();
		int qualitySetting = defconValues.qualitySetting;
		QualitySettings.SetQualityLevel(qualitySetting);
	}
	
	private void OnGameDidLoad()
	{
		if(_showLogs)
		{
		}
	}
	
	private void HandleLowQuality()
	{
		
	}
	
	private void SystemInfoDump()
	{
		// Collects device, graphics, OS, processor, memory and quality details into one multi-line
		// text, with one labelled group per line.
		StringBuilder dump = new StringBuilder("System Info Dump");
		dump.AppendLine();
		dump.AppendLine();
		
		dump.AppendFormat("Device Name - Model - Type : {0} - {1} - {2}", SystemInfo.deviceName, SystemInfo.deviceModel, SystemInfo.deviceType);
		dump.AppendLine();
		
		dump.AppendLine("Graphics :");
		dump.AppendFormat("\tDevice Name - Device ID : {0} - {1}", SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceID);
		dump.AppendLine();
		dump.AppendFormat("\tDevice Version - Device Vendor : {0} - {1}", SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsDeviceVendor);
		dump.AppendLine();
		dump.AppendFormat("\tMemory Size - Max Texture Size : {0} - {1}", SystemInfo.graphicsMemorySize, SystemInfo.maxTextureSize);
		dump.AppendLine();
		dump.AppendFormat("\tCurrent Resolution - Supported Resolutions : {0} - {1}", ResStr(Screen.currentResolution), GetScreenResolutions());
		dump.AppendLine();
		
		dump.AppendLine("System :");
		dump.AppendFormat("\tOS : {0}", SystemInfo.operatingSystem);
		dump.AppendLine();
		
		dump.AppendFormat("\tProcessor Count - Processor Type : {0} - {1}", SystemInfo.processorCount, SystemInfo.processorType);
		dump.AppendLine();
		dump.AppendFormat("\tSystem Memory : {0}", SystemInfo.systemMemorySize);
		dump.AppendLine();
		
		dump.AppendLine("Quality :");
		// names is indexed by the current level, so the name shown matches the number beside it.
		dump.AppendFormat("\tQuality Level - Quality Level Name : {0} - {1}", QualitySettings.GetQualityLevel(), QualitySettings.names[QualitySettings.GetQualityLevel()]);
		dump.AppendLine();
		dump.AppendFormat("\tTexture Quality - Anti Aliasing : {0} - {1}", QualitySettings.masterTextureLimit, QualitySettings.antiAliasing);
		dump.AppendLine();
		dump.AppendFormat("\tLOD Bias - Max LOD Level : {0} - {1}", QualitySettings.lodBias, QualitySettings.maximumLODLevel);
		dump.AppendLine();
		
		dump.AppendLine("End System Info Dump");
	}
	
	/// <summary>
	/// Builds "N resolutions , WxH , WxH" and then trims the trailing spaces and commas. For
	/// example, 800x600 and 1024x768 give "2 resolutions , 800x600 , 1024x768". A single mode uses
	/// "resolution", and zero modes give "0 resolutions".
	/// </summary>
	private string GetScreenResolutions()
	{
		int supportedResolutionCount = Screen.resolutions.Length;
		string ret = supportedResolutionCount.ToString() +
						( (supportedResolutionCount != 1) ? " resolutions" : " resolution" ) + " , ";
		foreach(Resolution res in Screen.resolutions)
		{
			ret += ResStr(res);
			ret += " , ";
		}
		ret = ret.TrimEnd(new char[]{' ', ','});
		return ret;
	}
	
	private string ResStr(Resolution res)
	{
		return res.width.ToString() + "x" + res.height.ToString();
	}
}
