/*
 * Initializes the CrittercismAndroid SDK with the bundle version as its version name and logcat
 * reporting off, then removes this component.
 */
using UnityEngine;

public class CrittercismInit : MonoBehaviour
{
	private const string CrittercismAppID = "CRITTERCISM_APP_ID";

	private void Awake()
	{
		string version = SVPlugin.GetBundleVersion();
		CrittercismConfig config = new CrittercismConfig();
		config.SetLogcatReportingEnabled(false);
		config.SetCustomVersionName(version);
		CrittercismAndroid.Init(CrittercismAppID, config);
		
		// No more need to exist
		Destroy(this);
	}
}
