using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class InteractionHelpers
{
    /// <summary>
    /// Default cap on how far the road walk goes.
    /// </summary>
    private const int DESIRED_TRAVEL_DISTANCE = 12;
    
    /// <summary>
    /// Attempts to find a world cell on a road in a certain direction from our starting cell.
    /// Returns the found cell or the last one found before actually searching if there are no more cells.
    /// 
    /// For example, start going down the street until we can't go down the street any more.
    /// </summary>
    /// <param name="forwards">direction terrain offsets to travel</param>
    public static WorldCell FindTravelCellFromCell(WorldCell startCell, bool forwards, int maxTravelDistance = DESIRED_TRAVEL_DISTANCE)
    {
        // The last entry is always the current end of the walk. The start cell is returned when no
        // road neighbour is found.
        List<WorldCell> foundCells = new List<WorldCell>();
        foundCells.Add(startCell);

        WorldCellManager worldCellManager = WorldCellManager.Instance;
        VehiclePathManager vehiclePathManager = VehiclePathManager.Instance;

        //look around the last found street cell for the next one
        for (int dist = 1; dist < maxTravelDistance; dist++)
        {
            bool roadFound = false;

            WorldCell currentCell = foundCells[foundCells.Count - 1];

            // Forwards scans neighbours from -1 up to 1, backwards from 1 down to -1, so the two
            // directions prefer opposite neighbours.
            int xTravelStart = forwards ? -1 : 1;
            int xStep = forwards ? 1 : -1;

            int zTravelStart = forwards ? -1 : 1;
            int zStep = forwards ? 1 : -1;

            for (int x = xTravelStart; !roadFound && x >= -1 && x <= 1; x += xStep)
            {
                for (int z = zTravelStart; z >= -1 && z <= 1; z += zStep)
                {
                    //throw away the diagonals
                    if ((x == 0 ^ z == 0))
                    {
                        WorldCell possibleCell = new WorldCell(currentCell.X + x, currentCell.Z + z);
                        // Cells already found are skipped so the walk never turns back on itself.
                        if (worldCellManager.HasStreetTile(possibleCell, false) && !foundCells.Contains(possibleCell))
                        {

                            int roadCellPathIndex = vehiclePathManager.PathTerrain.GetNearestPathNodeIndex(worldCellManager.GetWorldPosition(possibleCell));

                            // A cell whose nearest path node is blocked cannot continue the walk.
                            if (!vehiclePathManager.PathTerrain.IsNodeBlocked(roadCellPathIndex))
                            {
                                foundCells.Add(possibleCell);
                                roadFound = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (roadFound == false)
            {
                break;
            }
        }

        return foundCells[foundCells.Count - 1];
    }

    /// <summary>
    /// Returns the clip length in seconds, or 0 when the clip is missing, so PlayAnimationBlocking
    /// then waits zero seconds.
    /// </summary>
    public static float PlayAnimation(GameObject obj, string animName)
    {
        Animation anim = SVGameObjectUtil.GetComponentInChildren<Animation>(obj);
        AnimationClip clip = anim.GetClip(animName);

        if (clip == null)
        {
            return 0f;
        }

        anim.Play(animName);

        return clip.length;
    }

    public static IEnumerator PlayAnimationBlocking(GameObject obj, string animName)
    {
        float duration = PlayAnimation(obj, animName);

        yield return new WaitForSeconds(duration);
    }
}
