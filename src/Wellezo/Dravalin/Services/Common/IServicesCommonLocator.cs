/*
 * Exposes the shared service client and service settings together.
 */
using Wellezo.Dravalin.Services.Common;
namespace Wellezo.Dravalin.Services.Common
{
    public interface IServicesCommonLocator
    {
		IServiceClient ServiceClient { get; }
		ServicesSettings Settings { get; }
    }
}
