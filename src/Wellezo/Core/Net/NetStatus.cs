using ServiceStandIns;

namespace Wellezo.Core.Net
{
	/// <summary>
	/// Online while the host named by NetSettings.ActiveCheckUrl answers. The settings are read on
	/// every check, so a hostname changed later (experiment overrides) is the one checked.
	/// </summary>
	public class NetStatus : INetStatus
	{
		private readonly NetSettings _settings;

		public NetStatus(NetSettings settings)
		{
			_settings = settings;
		}

		public bool IsOnline
		{
			get { return ServiceHost.IsReachable(_settings.ActiveCheckUrl); }
		}
	}
}
