/*
 * Spawns up to maxNumPeepsAffected random peeps around a building's obstruction, stands each one
 * facing it with a look animation, then finishes the stage at once. The spawned peeps and their
 * interaction controllers are kept in affectedPeeps. HandlePeepDestroyed prunes that dictionary
 * when navigation reports a peep destroyed, so GetPeepInteractionControllers returns only peeps
 * still alive.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttractPeepsStage : ConstructionStage {
    public float radius = 50;
	public int maxNumPeepsAffected = 20;

	/// <summary>
	/// Keyed by the spawned peep object, so the destroy notification, which passes that object, can
	/// find and drop its entry.
	/// </summary>
	private Dictionary<GameObject, PeepInteractionController> affectedPeeps = new Dictionary<GameObject, PeepInteractionController>();
	
	void Start() {
		NavigationNotifications.PeepDestroyed += HandlePeepDestroyed;
	}

	void HandlePeepDestroyed (GameObject navObject)
	{
		PeepInteractionController controller;
		if(affectedPeeps.TryGetValue(navObject, out controller)) {
			affectedPeeps.Remove(navObject);
		}
	}

	public List<PeepInteractionController> GetPeepInteractionControllers() {
		List<PeepInteractionController> controllers = new List<PeepInteractionController>();
		// Copies the values into a new list, so callers can keep or change the result without
		// touching affectedPeeps.
		foreach(PeepInteractionController pic in affectedPeeps.Values) {
			controllers.Add(pic);
		}
		return controllers;
	}

	protected override void OnRun(Dictionary<string, object> runData) {
		GameObject tower = constructableBuilding.gameObject;
		SVObstruction ob = tower.GetComponent<SVObstruction>();
		
		if(!ob) {
			Debug.LogError("Attempt to attract peeps to an object that is not an obstruction: " + tower.name);
			return;
		}
		
		
		for(int i=0; i<maxNumPeepsAffected; i++) {
			GameObject peep = PeepManager.Instance.SpawnRandomPeep(null);
			// A failed spawn skips that index, so its spot stays empty and fewer than
			// maxNumPeepsAffected peeps may appear.
			if(peep == null) {
				continue;
			}


			PeepInteractionController pic = peep.GetComponent<PeepInteractionController>();
			affectedPeeps.Add(peep, pic);
			Vector3 destPos = GetDestPos(ob, i);
			affectedPeeps[peep].transform.localPosition = destPos;
			affectedPeeps[peep].transform.LookAt(ob.transform.position);
			PIAnimate animInteraction = new PIAnimate("stand and look", 1 * 60.0f); // seconds * frames
			pic.RunInteraction(animInteraction, null, true);
			
		}
		
		// Finishes in the same call; the peeps keep playing their animation after the stage has
		// ended.
		Finish();
	}
	
	private Vector3 GetDestPos(SVObstruction obstruction, int idx) {
		// Worked example with maxNumPeepsAffected 20: indices 0-4 go on the +X side, 5-9 on -X,
		// 10-14 on -Z and 15-19 on +Z. For idx 5, t is 0.25, so aboveCenter and toTheSides are
		// both false and x becomes -gridSizeX.
		float t = ((float)idx / (float)maxNumPeepsAffected);
		bool aboveCenter = t > 0.49f;
		bool toTheSides = (t < 0.249f || t > 0.749f);
		
		
		// Half the footprint in iso units, pushed out by 10% so peeps stand just outside the
		// building edge.
		float gridSizeX = SVObstructionManager.ObstructionToIso(obstruction.currentSizeX)*0.5f;
		float gridSizeZ = SVObstructionManager.ObstructionToIso(obstruction.currentSizeZ)*0.5f;
		gridSizeX *= 1.1f;
		gridSizeZ *= 1.1f;
		float x = 0.0f;
		float z = 0.0f;
		
		Vector3 center = obstruction.transform.position;
		
		// Maps each quarter of t onto 0.1-0.9 along its side with ±0.05 jitter; for idx 5, (1.0 %
		// 1) gives 0, so t is about 0.1 and z is about -0.8 of gridSizeZ.
		t = ((t*4.0f) % 1.0f) * 0.8f + 0.1f + Random.Range(-0.05f, 0.05f);
		if(aboveCenter) {
			x = ((t * gridSizeX*2.0f)-gridSizeX);
			z = (toTheSides) ? gridSizeZ : -gridSizeZ;
		} else {
			z = (t * gridSizeZ*2.0f)-gridSizeZ;
			x = (toTheSides) ? gridSizeX : -gridSizeX;
		}
		
		
		return new Vector3(center.x + x, center.y, center.z + z);
	}
}
