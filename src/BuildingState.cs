using System;

/// <summary>
/// Display states of a building's pick (icons, effects). A flag set: a building can be in several
/// at once, and (BuildingState)(-1) stands for "any state".
/// </summary>
[Flags]
public enum BuildingState
{
	None = 0,
	HARVEST_IDLE = 1 << 0,
	HARVEST_WORKING = 1 << 1,
	HARVEST_HARVESTABLE = 1 << 2,
	FUNDING_IDLE = 1 << 3,
	FUNDING_FUNDABLE = 1 << 4,
	FUNDING_FUNDED = 1 << 5,
	PRODUCTION_FINISHED = 1 << 6,
	UPGRADE_AVAILABLE = 1 << 7,
	ACTION_BAR_TARGET = 1 << 8,
	ROAD_DISABLED = 1 << 9,
	FRANCHISE_FUNDABLE = 1 << 10,
	SPECIALISTSPAWNER_CHARGING = 1 << 11,
	SPECIALISTSPAWNER_CHARGED = 1 << 12,
	SPECIALISTSPAWNER_CHARGED_EFFECT = 1 << 13
}
