/*
 * Starts the city projects manager's normal event spawning, then finishes immediately.
 */
using UnityEngine;

public class SETriggerNormalEventSpawning : SVSequenceEffect {
	
	protected override void OnStart() {
		base.OnStart();
		
		CityProjectsManager.Instance.StartNormalEventSpawning();
		
		Finish();
	}
}
