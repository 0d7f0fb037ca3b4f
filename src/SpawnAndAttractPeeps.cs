using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;

//Asks the PeepManager to either spawn new Peeps or attract existing peeps and make them move to the target.

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public class SpawnAndAttractPeeps : Behavior
{
    public int _numPeepsToAttract = 1;
    public int _radius = 100;
    public bool _run;

    public override void Run(GameObject target)
    {
        List<Peep> peepList = new List<Peep>();
        // Asks for at most _numPeepsToAttract existing peeps within _radius of the target.
        PeepManager.GetPeepsWithinRadius(target.transform.position, _radius, ref peepList, _numPeepsToAttract, string.Empty, string.Empty);
        int numPeepsFound = peepList.Count;
        for (int i = 0; i < numPeepsFound; ++i)
        {
            // "run" is passed only when _run is set; otherwise the walk animation argument is
            // null.
            peepList[i].Controller.RunInteraction(new PIWalkTo(null, target, (_run ? "run" : null), true), null, true);
        }

        // Only the shortfall is spawned: wanting 5 and finding 2 spawns 3.
        int neededPeeps = _numPeepsToAttract - numPeepsFound;
        if (neededPeeps > 0)
        {
            peepList = PeepManager.Instance.SpawnPeepsNearby(target, neededPeeps, string.Empty, string.Empty, false); //comes in already walking to the first random spot

            numPeepsFound = peepList.Count;

            //once that peep gets to it's destination we need to redirect to the building.
            for (int i = 0; i < numPeepsFound; ++i)
            {
                // Spawned peeps get the same walk-to interaction as the peeps that were found.
                peepList[i].Controller.RunInteraction(new PIWalkTo(null, target, (_run ? "run" : null), true), null, true);
            }
        }
    }
}
