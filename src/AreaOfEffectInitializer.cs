/*
 * Ties the AoE inventory tracker and view setup to this component's lifetime: Start initializes
 * them and OnDestroy cleans them up.
 */
using UnityEngine;

public class AreaOfEffectInitializer : MonoBehaviour
{
	void Start ()
	{
        AreaOfEffectInventoryTracker.Initialize();
        AreaOfEffectView.Initialize();
	}

    void OnDestroy()
    {
        AreaOfEffectInventoryTracker.Cleanup();
        AreaOfEffectView.Cleanup();
    }
}
