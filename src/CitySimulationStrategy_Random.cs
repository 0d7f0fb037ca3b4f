/*
 * Picks a random affordable action, or returns null when no action in the list is affordable.
 */
using UnityEngine;
using System.Collections.Generic;

public class CitySimulationStrategy_Random : CitySimulationStrategy {
    public CitySimulationStrategy_Random() {
        StrategyType = StrategyTypes.Random;
    }

    public override CitySimulationAction SelectAction(List<CitySimulationAction> actionList) {
        if (actionList.Count == 0) return null;

        // Each unaffordable pick is removed from the caller's list, so the loop ends after at most
        // the starting Count draws and leaves the list shorter.
        while (actionList.Count > 0) {
            int selectedAction = UnityEngine.Random.Range(0, actionList.Count);
            if (actionList[selectedAction].canAfford) {
                _prevActionDescription = actionList[selectedAction].ToString();
                return actionList[selectedAction];
            } else
                actionList.RemoveAt(selectedAction);
        }
        return null;
    }
}
