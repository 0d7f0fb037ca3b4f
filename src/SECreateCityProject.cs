/*
 * Sets up a city project for a scripted sequence step and completes once the project is ready to
 * be finished. OnStart lowers CityProjectsManager.GIMME_THRESHOLD to 1, then either reuses the
 * first active project or subscribes to CityProjectCreated and asks the manager to create one.
 * HandleProjectCreated optionally moves the project onto street cells near a position from
 * _positionFinder, makes sure the inventory holds its Costs, and calls Finish. OnLeaveNode puts
 * the saved threshold back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SECreateCityProject : SVSequenceEffect
{
    [SerializeField] protected WorldCellFinder _positionFinder;
    
    protected override void OnStart()
    {
        // We must lower the gimme threshold or else the city project will immediately finish.
        _oldGimmeThreshold = CityProjectsManager.GIMME_THRESHOLD;
        CityProjectsManager.GIMME_THRESHOLD = 1;

        // If there's already an active project, don't recreate.
        List<CityProject> activeProjects = CityProjectsManager.Instance.GetActiveCityProjects();
        if (activeProjects != null && activeProjects.Count > 0)
        {
            // The existing project goes through the same placement and resource steps as a newly
            // created one.
            HandleProjectCreated(activeProjects.First());
            return;
        }

        // Otherwise, start a new one.
        CityProjectsManager.CityProjectCreated += HandleProjectCreated;
        CityProjectsManager.Instance.DebugCreateNormalCityProject();
    }

    private int _oldGimmeThreshold;

    protected override void OnLeaveNode()
    {
        base.OnLeaveNode();

        CityProjectsManager.GIMME_THRESHOLD = _oldGimmeThreshold;
    }

    private void HandleProjectCreated(CityProject project)
    {
        // Unsubscribing first means this instance handles only one created project per start.
        CityProjectsManager.CityProjectCreated -= HandleProjectCreated;
        
        // Put the project in a reasonable location.
        Vector3 pos;
        // If there is no finder, or it finds no position, the project keeps the cells it was
        // created with.
        if (_positionFinder != null && _positionFinder.TryGetPosition(out pos))
            MoveProjectToPos(project, pos);
            
        // Ensure that we have the items needed to complete this project.
        bool areRequiredResourcesPresent = InventoryHelper.CheckItems(project.Costs);
        if (!areRequiredResourcesPresent)
            InventoryHelper.ForceAddItems(project.Costs, "ftue_ensure_has_event_costs");
        
        Finish();
    }

    /// <summary>
    /// Collects the street cell at pos plus adjacent street cells until there are
    /// numberOfStreetTilesNeeded of them, then retargets the project. For example, with 3 needed,
    /// the list starts as [cell], and the first two adjacent cells that have street tiles bring it
    /// to 3. If only one adjacent street cell exists, the list ends at 2, an error is logged and
    /// the project is not moved.
    /// </summary>
    private void MoveProjectToPos(CityProject project, Vector3 pos)
    {
        WorldCell cell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(pos);

        StreetTile goodStreetTile = WorldCellManager.Instance.GetStreetTile(cell);

        if (goodStreetTile == null)
        {
            Debug.LogError("No street tile at " + pos + " -- can't put city project there!");
            return;
        }

        List<WorldCell> streetTileWorldCells = new List<WorldCell>();
        streetTileWorldCells.Add(cell);

        WorldCellRect streetTileWorldCellRect = new WorldCellRect(cell);
        foreach (WorldCell adjWorldCell in WorldCellManager.Instance.GetAdjacentWorldCells(streetTileWorldCellRect))
        {
            if (WorldCellManager.Instance.GetStreetTile(adjWorldCell) != null)
            {
                streetTileWorldCells.Add(adjWorldCell);
                if (streetTileWorldCells.Count == project.Data.numberOfStreetTilesNeeded)
                    break;
            }
        }

        if (streetTileWorldCells.Count == project.Data.numberOfStreetTilesNeeded)
            project.SetTargetWorldCells(streetTileWorldCells);
        else
            Debug.LogError("Couldn't move street to position " + pos + " because there aren't enough street tiles there!");
    }
}
