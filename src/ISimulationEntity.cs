using UnityEngine;

/// <summary>
/// A game object part the city simulation can act on. SimulationBuildActions offers actions to the
/// factory, SimulationExecuteAction carries one out, and GetSecondsTilNextInteraction gives the
/// wait until the next one (-1 for none pending).
/// </summary>
public interface ISimulationEntity
{
	void SimulationBuildActions(CitySimulationActionFactory factory);

	GameObject SimulationExecuteAction(int userData = 0);

	int GetSecondsTilNextInteraction();
}
