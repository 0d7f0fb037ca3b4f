/// <summary>
/// Raised for any production building when one of its orders starts or is harvested.
/// </summary>
public delegate void ProductionBuildingOrderEvent(ProductionBuilding building, ProductionBuildingOrder order);
