namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// Whether the attribution backend counts the events as real (Production) or as tests.
	/// </summary>
	public enum TrackerEnvironment
	{
		Sandbox,
		Production
	}
}
