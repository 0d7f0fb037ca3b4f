// Namespaces that first-commit files import with `using` but take no type from. The libraries behind them are not
// part of this program; an empty declaration is all that lets those `using` lines resolve.
namespace Cityville.Zmc {}
namespace Cytera.Valrevex.Common {}
namespace ExhaustedEcho {}
namespace ExternalDependency {}
namespace FQL.Events {}
namespace Lib {}
namespace Lorvoza {}
namespace Lorvoza.Data {}
namespace Lorvoza.Engine {}
namespace Lorvoza.Ngui {}
namespace Lorvoza.Services {}
namespace Lorvoza.UI {}
namespace Lorvoza.UI.Hud {}
namespace Lorvoza.UI.Strings {}
namespace Network {}
namespace Next.ConvenienceActions.EnvironmentQueries {}
namespace Next.UI.Screens {}
namespace ProtoTypes {}
namespace SVSpaceDLL {}
namespace Tellatra {}
namespace Valteren.Game {}
namespace Valteren.Main {}
namespace ZMOW {}
namespace ZMachine {}
namespace ZUI {}
namespace Boomlagoon.JSON {}
