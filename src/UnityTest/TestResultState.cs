namespace UnityTest
{
	/// <summary>
	/// The outcome kind an ITestResult reports; no caller reads a particular value.
	/// </summary>
	public enum TestResultState
	{
	}
}
