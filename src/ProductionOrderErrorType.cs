/// <summary>
/// Why a production order could not be started or collected. ProductionBuilding reports NO_ERROR
/// and ProductionBuildingDialog tests OK, so OK names the same value.
/// </summary>
public enum ProductionOrderErrorType
{
	NO_ERROR = 0,
	OK = NO_ERROR,
	NEED_MORE_SLOTS,
	OUT_OF_SLOTS,
	INVENTORY_FULL,
	CANNOT_AFFORD,
	ORDER_NOT_READY,
	OTHER
}
