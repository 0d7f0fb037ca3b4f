using UnityEngine;

namespace Wellezo.ATF
{
	/// <summary>
	/// Reports the result of an integration test run to whatever runs the game (the log).
	/// </summary>
	public static class IntegrationTest
	{
		public static void Pass(GameObject source)
		{
			Debug.Log("IntegrationTest: passed (" + (source != null ? source.name : "no object") + ")");
		}
	}
}
