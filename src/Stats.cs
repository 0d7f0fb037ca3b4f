/// <summary>
/// The statistics the city simulator keeps by name. CitySimulationManager tracks an item gained
/// or spent only when "ItemGain_" / "ItemSpent_" + its name is listed, and a reason specialists
/// are spent for only when "SpecialistSpentReason_" + the reason is listed (it logs an error for
/// any other reason). The reasons are those the game spends items for.
/// </summary>
public enum Stats
{
	SpecialistSpentReason_StartBuilding,
	SpecialistSpentReason_UpgradeStart,
	SpecialistSpentReason_StartProduction,
	SpecialistSpentReason_CityProjectStart,
	SpecialistSpentReason_LandExpansionStart,
	SpecialistSpentReason_GatewayUnlockStart,
	SpecialistSpentReason_FestivalOrderCosts,
	SpecialistSpentReason_FestivalOrder,
	SpecialistSpentReason_inventory_upgrade,
	SpecialistSpentReason_repair_landmark,
	SpecialistSpentReason_supercharge_landmark,
	SpecialistSpentReason_Builder
}
