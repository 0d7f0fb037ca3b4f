/*
 * Spawns a scaffolding box over a building under construction and rewires the stage sequence
 * object to stand in for the building while the box is shown. SpawnBox chooses a prefab from the
 * footprint size and visual height and parents the instance under the construction sequence.
 * SetupStageSequenceComponents then copies the box collider onto the sequence's collider and
 * points the pick display, info panels, action bar and touch handling at the building. The stage
 * finishes in the same call, whether or not a box was spawned.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoxDropConstructionStage : ConstructionStage
{
    [SerializeField]
    protected ScaffoldingAssetsContainer _scaffoldingAssets = null;
    
    public GameObject BoxInstance
    {
        get;
        protected set;
    }
    
    protected override void OnRun(Dictionary<string, object> runData)
    {
        bool success = false;
        
        if (_scaffoldingAssets != null)
        {
            SpawnBox();
            success = true;
        }

        // A missing assets container only logs; Finish still runs below on both paths.
        if (!success)
        {
            Debug.LogError("Construction Error -- No Box Prefab Specified on " + constructableBuilding.gameObject.name);
        }

        Finish();
    }
    
    protected virtual void SpawnBox()
    {
        SVObstruction obstruction = constructableBuilding.gameObject.GetComponent<SVObstruction>();
        
        // The height of the tallest renderer decides between the small and tall scaffolding sets
        // in ScaffoldingAssetsContainer.
        Vector3 visualBoundingBox = GetVisualBoundingBox(constructableBuilding.gameObject);        
        GameObject scaffoldingPrefab = _scaffoldingAssets.GetScaffoldingPrefab(
            obstruction.sizeX,
            obstruction.sizeZ,
            visualBoundingBox.y);
        
        Vector3 scale = Vector3.one;
        // Created as a child of this stage, then moved under the construction sequence instance
        // with unit scale.
        BoxInstance = NGUITools.AddChild(gameObject, scaffoldingPrefab);
        Transform boxTransform = BoxInstance.transform;
        boxTransform.parent = constructableBuilding.ConstructionSequenceInstance.transform;
        boxTransform.localScale = scale;
        
        SetupStageSequenceComponents(scale);
    }

    private static Vector3 GetVisualBoundingBox(GameObject obj) {

        // Takes the per-axis maximum over renderers, not their combined bounds: renderers of size
        // (2,5,1) and (4,3,1) give (4,5,1). Null entries are skipped, and with no renderers the
        // result is zero, which selects the small prefabs.
        Renderer[] renderers = SVGameObjectUtil.GetAllComponents<Renderer>(obj);
        Vector3 dimensions = new Vector3(0.0f, 0.0f, 0.0f);

        foreach (Renderer r in renderers) {
            if(r == null)
                continue;

            dimensions.x = Mathf.Max(r.bounds.size.x, dimensions.x);
            dimensions.y = Mathf.Max(r.bounds.size.y, dimensions.y);
            dimensions.z = Mathf.Max(r.bounds.size.z, dimensions.z);
        }

        return dimensions;
    }
    
    private void SetupStageSequenceComponents(Vector3 localScale) {
        BoxCollider boxInstanceCollider = BoxInstance.GetComponent<BoxCollider>();
        BoxCollider boxCollider = GetStageComponent<BoxCollider>();

        // The box's own collider is scaled into the stage sequence collider and then disabled,
        // leaving only the sequence's collider enabled.
        boxCollider.center = new Vector3(boxInstanceCollider.center.x * localScale.x, boxInstanceCollider.center.y * localScale.y, boxInstanceCollider.center.z * localScale.z);
        boxCollider.size = new Vector3(boxInstanceCollider.size.x * localScale.x, boxInstanceCollider.size.y * localScale.y, boxInstanceCollider.size.z * localScale.z);
        boxInstanceCollider.enabled = false;
        boxCollider.enabled = true;

        PickDisplay pickDisplay = GetStageComponent<PickDisplay>();
        // Places the pick at the top centre of that collider: a centre y of 2 and a size y of 4
        // give an offset y of 4.
        pickDisplay.Offset = new Vector3(boxCollider.center.x, boxCollider.center.y + boxCollider.size.y / 2.0f, boxCollider.center.z);

        InfoDisplayBuilding displayBuilding = GetStageComponent<InfoDisplayBuilding>();
		// The info, specialist and landmark panels are optional and null-checked. The action bar
		// and touch delegate are used unchecked, so the sequence object is expected to carry both.
		if (null != displayBuilding) {
			displayBuilding.dataScript = constructableBuilding.gameObject.GetComponent<SVDataScript>();
		}

        BuildingRotation br = constructableBuilding.GetComponent<BuildingRotation>();

        // The scaffolding follows the building's rotation only when the building has a
        // BuildingRotation; the box prefab must then carry a Scaffolding component.
        if (br != null) {
            Scaffolding scaffolding = BoxInstance.GetComponent<Scaffolding>();
            scaffolding.Setup(br);
        }

	    SpecialistInfoBuilding specialistInfoBuilding = GetStageComponent<SpecialistInfoBuilding>();
	    if (specialistInfoBuilding != null) {
		    specialistInfoBuilding.SetTargetObject(constructableBuilding.gameObject);
	    }

	    LandmarkInfoBuilding landmarkInfoBuilding = GetStageComponent<LandmarkInfoBuilding>();
	    if (landmarkInfoBuilding != null) {
		    landmarkInfoBuilding.SetTargetObject(constructableBuilding.gameObject);
	    }

	    ActionBarController actionBar = GetStageComponent<ActionBarController>();
	    actionBar.Target = constructableBuilding.gameObject;

        SVTouchDelegate touchDelegate = GetStageComponent<SVTouchDelegate>();
        touchDelegate.TouchBehaviors.Add(actionBar);
    }

	/// <summary>
	/// Skipping spawns the same box. The Finish inside OnRun does nothing while the state is
	/// Skipping, and ConstructionStage.Skip completes the stage instead.
	/// </summary>
	protected override void OnSkip() {
		OnRun(null);
	}
}
