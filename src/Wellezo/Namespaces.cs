// Namespaces of the maker's libraries that first-commit files import with `using` but take no type from yet.
// An empty declaration is all that lets those `using` lines resolve; the namespaces that hold types are declared
// by the files of those types. Note: because Wellezo.Dravalin.Exception exists, code declared inside a
// Wellezo.Dravalin.* namespace must write System.Exception, as a bare `Exception` names that namespace.

namespace Wellezo.Core.Apptamination {}
namespace Wellezo.Core.JsonGameModel {}
namespace Wellezo.Core.Net {}
namespace Wellezo.Core.Platform {}
namespace Wellezo.Core.RuntimeGuard {}
namespace Wellezo.Core.UI {}
namespace Wellezo.Core.Util {}
namespace Wellezo.CoreModel {}
namespace Wellezo.Cryptography {}
namespace Wellezo.Dravalin.Api {}
namespace Wellezo.Dravalin.ClientProperty {}
namespace Wellezo.Dravalin.CloudStorageV2_1 {}
namespace Wellezo.Dravalin.CloudStorageV2_1Model {}
namespace Wellezo.Dravalin.Diagnostics {}
namespace Wellezo.Dravalin.Exception {}
namespace Wellezo.Dravalin.GuildsModelV2 {}
namespace Wellezo.Dravalin.GuildsV2 {}
namespace Wellezo.Dravalin.LeaderboardsV2Model {}
namespace Wellezo.Dravalin.Log {}
namespace Wellezo.Dravalin.LogService {}
namespace Wellezo.Dravalin.Mobile {}
namespace Wellezo.Dravalin.Services.Analytics {}
namespace Wellezo.Dravalin.Services.Authentication {}
namespace Wellezo.Dravalin.Services.ClientProperty {}
namespace Wellezo.Dravalin.Services.InRequest {}
namespace Wellezo.Dravalin.Services.Notifications {}
namespace Wellezo.Dravalin.Services.Rpc {}
namespace Wellezo.Dravalin.Services.Share {}
namespace Wellezo.Dravalin.Services.Social {}
namespace Wellezo.Dravalin.Services.Support {}
namespace Wellezo.Dravalin.Services.Timer {}
namespace Wellezo.Framework.Notifications {}
namespace Wellezo.Framework.Session.Context {}
namespace Wellezo.Gd {}
namespace Wellezo.Hsga.Persistence {}
namespace Wellezo.Job {}
namespace Wellezo.Packaging {}
namespace Wellezo.PerfMetrics {}
namespace Wellezo.Promo.UI {}
namespace Wellezo.Promotion {}
namespace Wellezo.Slots {}
namespace Wellezo.UserAcquisition.Unity {}
namespace Wellezo.Utils.GUIDS {}
namespace Wellezo.WorkerThread {}
namespace Wellezo.ZAP.BlobIO {}
namespace Wellezo.ZGS {}
namespace Wellezo.Zoma.AssetBundleSystem {}
namespace Wellezo.Zoma.Proto {}
namespace Wellezo.ZooLib {}
namespace Wellezo.ZoopLib {}
namespace WellezoCompat {}
