// Stand-in for CrittercismConfig (the Crittercism crash-reporting SDK): holds the options handed to
// CrittercismAndroid.Init.
public class CrittercismConfig
{
	public bool LogcatReportingEnabled { get; private set; }
	public string CustomVersionName { get; private set; }

	public void SetLogcatReportingEnabled(bool enabled)
	{
		LogcatReportingEnabled = enabled;
	}

	public void SetCustomVersionName(string versionName)
	{
		CustomVersionName = versionName;
	}
}
