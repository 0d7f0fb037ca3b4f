/// <summary>
/// What a city simulation action does. CitySimulationStrategy_Ranked indexes its rank table by
/// this number, so the order below is the order of that table.
/// </summary>
public enum ActionType
{
	Invalid,
	HarvestCoins,
	HarvestGoods,
	HarvestSpecialists,
	CompleteConstruction,
	BuyHouse,
	BuyBusiness,
	BuyProduction,
	BuyStorage,
	BuyAttraction,
	BuyCivic,
	BuyFranchise,
	BuyDecoration,
	BuyExpansion,
	BuildRoads,
	ScrapHouse,
	VisitFriends,
	UpgradeBuilding,
	UpgradeSpecialistStorage,
	CraftSpecialists,
	SupplyBusiness,
	OrderProductionGoods,
	StartCityProject,
	BuildFranchiseBusiness,
	RepairFestivalGrounds,
	CompleteFestivalGrounds,
	CompleteFestivalOrder,
	CollectJobBoard
}
