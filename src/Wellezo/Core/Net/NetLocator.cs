using Wellezo.Core.CustomCoroutines;

namespace Wellezo.Core.Net
{
	/// <summary>
	/// Holds the network package's parts: its settings, the coroutine runner requests run on, and
	/// the online status built from the settings.
	/// </summary>
	public class NetLocator : INetLocator
	{
		private readonly ICoroutinesLocator _coroutines;
		private readonly NetSettings _settings;
		private readonly INetStatus _netStatus;

		public NetLocator(ICoroutinesLocator coroutines, NetSettings settings)
		{
			_coroutines = coroutines;
			_settings = settings;
			_netStatus = new NetStatus(settings);
		}

		public INetStatus NetStatus
		{
			get { return _netStatus; }
		}

		public NetSettings Settings
		{
			get { return _settings; }
		}

		public ICoroutinesLocator Coroutines
		{
			get { return _coroutines; }
		}
	}
}
