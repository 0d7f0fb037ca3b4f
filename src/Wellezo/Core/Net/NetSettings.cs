namespace Wellezo.Core.Net
{
	/// <summary>
	/// Settings of the network package. ActiveCheckUrl is the host whose reachability decides
	/// whether the device counts as online; startup sets it from the "WellezoServiceHostname"
	/// setting.
	/// </summary>
	public class NetSettings
	{
		public string ActiveCheckUrl;
	}
}
