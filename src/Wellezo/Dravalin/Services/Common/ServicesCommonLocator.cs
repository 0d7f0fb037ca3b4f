using Wellezo.Core.Net;

namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// Builds the one service client every service package shares, over the network package and
	/// the services settings.
	/// </summary>
	public class ServicesCommonLocator : IServicesCommonLocator
	{
		private readonly ServicesSettings _settings;
		private readonly IServiceClient _serviceClient;

		public ServicesCommonLocator(INetLocator netLocator, ServicesSettings settings)
		{
			_settings = settings;
			_serviceClient = new ServiceClient(netLocator, settings);
		}

		public IServiceClient ServiceClient
		{
			get { return _serviceClient; }
		}

		public ServicesSettings Settings
		{
			get { return _settings; }
		}
	}
}
