/*
 * Tracks simulated time for the simulator as sessions separated by intermissions, and decides when
 * to stop. CitySimulationManager calls PassTime once per loop iteration. It advances the session
 * and total clocks, rolls over to the next session once the session length is reached, and
 * requests a stop at the configured day or level.
 */
using System;
using UnityEngine;

public class CitySimulationSessionManager : MonoBehaviour
{
	public  float			sessionTimeMinutes = 10.0f;
	public  float			sessionsPerDay = 3f;
	public  float			intermissionTimeMinutes = 110.0f;	
	/// <summary>
	/// Zero disables this stop condition, as it does for stopAfterDay.
	/// </summary>
	public  int 			stopAtLevel = 0;
	public  int 			stopAfterDay = 0;
	public  bool 			uploadBlobOnStop = false;
	public  string 			uploadBlobName = string.Empty;	
	
	public  TimeSpan		CurrentSessionTimeSpan { get; private set; }
	public  TimeSpan		CurrentSimulationTimeSpan { get; private set; }
	public  int				CurrentSessionIndex { get; private set; }
	
	public CitySimulationSessionManager()
	{
		CurrentSessionTimeSpan = TimeSpan.Zero;
		CurrentSimulationTimeSpan = TimeSpan.Zero;
		CurrentSessionIndex = 0;
	}
	
	public static CitySimulationSessionManager Instance
	{ 
		get { return SVSingleton<CitySimulationSessionManager>.Get(); }
	}
	
	/// <summary>
	/// Uploading requires a stop day or level and a blob name; a name without uploadBlobOnStop is
	/// rejected as well.
	/// </summary>
	public bool AreSettingsValid()
	{
		if(uploadBlobOnStop)
		{
			if(stopAfterDay == 0 && stopAtLevel == 0)
			{
				Debug.LogError("uploadBlobOnStop was set but I have to be told what day/level to stop and upload on.  You can't do it withough setting stopAfterDay or stopAtLevel");
				return false;
			}
			
			if(uploadBlobName == string.Empty)
			{
				Debug.LogError("You must provide a valid uploadBlobName");
				return false;
			}
		}
		else
		{
			if(uploadBlobName != string.Empty)
			{
				Debug.LogError("uploadBlobName was set but uploadBlobOnStop wasn't.  That's probably a mistake");
				return false;
			}
		}
		return true;
	}
	
	public void PassTime(CitySimulationAction lastActionTaken, int minTimeTilNextHarvest)
	{
		int timeToPassSeconds = 1;
		
		// By default one second passes. When no action was taken the clock jumps to the next
		// harvest time instead.
		if(lastActionTaken == null && minTimeTilNextHarvest > 0)
		{
			timeToPassSeconds = minTimeTilNextHarvest;
		}

		bool hasPassedSessionLength = false;
		float sessionOverTimeMinutes;
		
		//-- if the current session time is greater than the required session length in minutes...
		if(CurrentSessionTimeSpan.TotalMinutes >= sessionTimeMinutes)
		{
			hasPassedSessionLength = true;
			sessionOverTimeMinutes = (float)CurrentSessionTimeSpan.TotalMinutes - sessionTimeMinutes;
			
			// need at least enough time passed to be outside the window
			timeToPassSeconds = Mathf.Max(timeToPassSeconds, (int)((intermissionTimeMinutes - sessionOverTimeMinutes) * 60));
						
			//----- if the number of normal sessions is a whole number (ie. this was the last session for today)...
			if((CurrentSessionIndex+1) % sessionsPerDay == 0f)
			{
				//-------- add remaining needed time to equal the rest of the day
				timeToPassSeconds += Mathf.Max(0, (int)((1440 - ((sessionTimeMinutes + intermissionTimeMinutes) * sessionsPerDay)) * 60));
			}
		}

		TimeSpan timeToPass = TimeSpan.FromSeconds((double)timeToPassSeconds);
		
		//-- if session length has been passed...
		if(hasPassedSessionLength)
		{
			CitySimulationStats.Instance.OnSessionOver();
			AdvanceSimulationTime(timeToPass);
			CitySimulationStats.Instance.OnSessionStart();
			CurrentSessionTimeSpan = TimeSpan.Zero;
			CurrentSessionIndex++;
		}
		else
		{
			AdvanceSimulationTime(timeToPass);
		}
		
		
		// StopSimulator only posts a request, which the master loop handles on its next iteration.
		if((stopAfterDay != 0 && CurrentSimulationTimeSpan.Days >= stopAfterDay)
			|| (stopAtLevel != 0 && SVLevelManager.Instance.Level >= stopAtLevel)
			)
		{
			CitySimulationManager.Instance.StopSimulator();
			
			if(uploadBlobOnStop && uploadBlobName != string.Empty)
			{
				// Saving is re-enabled first, since SimulationEnabled holds a save-pause handle
				// while running.
				CitySimulationManager.SetSavingDisabled(false);
				SVGameManager.Instance.SaveUserBlobAndObserve(null, ()=>{});
			}
		}
	}
	
	private void AdvanceSimulationTime(TimeSpan simTime)
	{
		CurrentSessionTimeSpan = CurrentSessionTimeSpan.Add(simTime);
		CurrentSimulationTimeSpan = CurrentSimulationTimeSpan.Add(simTime);
	}
}
