/*
 * Outside visit mode, Init registers this tile as the static Instance, renames it and runs the
 * base init. In visit mode Init does nothing, and Instance keeps whatever it held before.
 */
using UnityEngine;

public class ProjectEntryStreetTile : StreetTileDummy
{
	//============================================================================//
	private static ProjectEntryStreetTile _Instance;
	public static ProjectEntryStreetTile Instance
	{
		get{ return _Instance; }
	}
	
	//============================================================================//
    public override void Init() 
	{
		if(!SVVisitModeManager.VisitMode)
		{
			_Instance = this;
			gameObject.name = "street_entry_project";
			base.Init();
		}
    }
}
