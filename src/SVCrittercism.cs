using UnityEngine;

/// <summary>
/// All our direct links to Crittercism code are in this class.
/// </summary>
public class SVCrittercism
{
	/// <summary>
	/// Every call here goes to the Android plugin.
	/// </summary>
	public static void CrittercismLeaveBreadcrumb(string message)
	{
		CrittercismAndroid.LeaveBreadcrumb(message);
	}

	public static void CrittercismSetUsername(string username)
	{
		CrittercismAndroid.SetUsername(username);
	}

	public static void CrittercismSetOptOut(bool b)
	{
		CrittercismAndroid.SetOptOut(b);
	}

	public static void CrittercismSetMetaData( string key, string value )
	{
		// The single key and value are wrapped as one-element arrays.
		CrittercismAndroid.SetMetadata( new [] { key }, new [] { value } );
	}
}
