/*
 * Forces one building, found through _buildingFinder, into a state where it is ready to collect.
 * Validation fails the step if the finder is missing or does not validate. OnStart handles both
 * supported components on the target if both are present. It finishes if at least one of them was
 * acted on and fails otherwise.
 */
using UnityEngine;

public class SEForceHarvestable : SVSequenceEffect
{
    [SerializeField] protected GameObjectFinder _buildingFinder;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        // IsValid is checked before ValidateFinder, so an unset finder produces the more specific
        // message.
        if (!_buildingFinder.IsValid)
        {
            Fail("No building finder specified to get a building to make harvestable!");
        }
        else if (!_buildingFinder.ValidateFinder())
        {
            Fail("Building finder failed validation!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject targetGo = null;
        if (_buildingFinder.TryGetTarget(out targetGo))
        {
            bool harvestableFound = false;
            HarvestableBuilding harvestableComponent = targetGo.GetComponent<HarvestableBuilding>();
            if (harvestableComponent != null)
            {
                harvestableComponent.ForceHarvestable();
                harvestableFound = true;
            }

            // This check is separate from the HarvestableBuilding one, so a building carrying both
            // components gets both treatments.
            SpecialistSpawnerBuilding specialistSpawnerComponent = targetGo.GetComponent<SpecialistSpawnerBuilding>();
            if (specialistSpawnerComponent != null)
            {
                // A spawner that also has a ChargeableBuilding is filled to full charge instead of
                // being made spawn-ready.
                ChargeableBuilding chargeComponent = targetGo.GetComponent<ChargeableBuilding>();
                if (chargeComponent != null)
                {
                    chargeComponent.ForceChargeToFull();
                    harvestableFound = true;
                }
                else
                {
                    specialistSpawnerComponent.MakeSpawnReady(true);
                    harvestableFound = true;
                }
            }

            // Fails only when the target has neither a HarvestableBuilding nor a
            // SpecialistSpawnerBuilding.
            if (harvestableFound)
            {
                Finish();
            }
            else
            {
                Fail("The found building : " + targetGo.name + " doesn't have a HarvestableBuilding or SpecialistSpawnerBuilding component!");
            }
        }
        else
        {
            Fail("Couldn't find a building to make harvestable!");
        }
    }
}
