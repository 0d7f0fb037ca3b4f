/*
 * Writes a configured value into ChargePercentageOnNext on buildings matched by a proto id finder.
 * A found building counts as valid only when it has both a SpecialistSpawnerBuilding and a
 * ChargeableBuilding component. The loop calls Finish or Fail for each building in turn, and the
 * step fails when the finder returns nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class SESetProsPercentageOnNext : SVSequenceEffect
{
    [SerializeField]
    protected ProtoIDFinder _buildingFinder;
    [SerializeField]
    protected int _percentage;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        if (!_buildingFinder.ValidateFinder())
        {
            Fail("Building finder failed validation!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        List<GameObject> buildings = null;

        if (_buildingFinder.TryGetTargetAll(out buildings))
        {
            foreach (var building in buildings)
            {
                bool validBuilding = false;

                // The spawner component only gates the write; the value goes to the
                // ChargeableBuilding on the same object, and a building missing either component
                // is treated as invalid.
                SpecialistSpawnerBuilding spawnerBuilding = building.GetComponent<SpecialistSpawnerBuilding>();
                if (spawnerBuilding != null)
                {
                    ChargeableBuilding charBuilding = building.GetComponent<ChargeableBuilding>();
                    if (charBuilding != null)
                    {
                        charBuilding.ChargePercentageOnNext = _percentage;
                        validBuilding = true;
                    }
                }
                
                if (validBuilding)
                {
                    Finish();
                }
                else
                {
                    Fail("The found building : " + building.name + " doesn't have a SpecialistSpawnerBuilding component!");
                }
            }
        }
        else
        {
            Fail("Couldn't find a building to set percentage!");
        }
    }
}
