// Stand-in for the Facebook SDK and its JSON helpers: namespaces that first-commit files import with `using`
// (CityMobileStartup, CityInventoryCard, CityProjectsManager) but take no type from.
namespace Facebook.MiniJSON {}
namespace FacebookUtil {}
namespace FacebookSimpleJSON {}
