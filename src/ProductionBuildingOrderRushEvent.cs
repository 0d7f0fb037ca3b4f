/// <summary>
/// Raised for any production building when one of its orders is rushed: the hard currency paid and
/// the seconds that were left.
/// </summary>
public delegate void ProductionBuildingOrderRushEvent(ProductionBuilding building, ProductionBuildingOrder order, int hcCost, long timeRemaining);
