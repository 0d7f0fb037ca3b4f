using UnityEngine;

/// <summary>
/// Destroys target once the watched system and its children have no live particles.
/// </summary>
public class ParticleKiller : MonoBehaviour {
	
	public GameObject target;
	public ParticleSystem particleSystemToWatch;
		
	// Update is called once per frame
	public void Update () {
		if(particleSystemToWatch != null && !particleSystemToWatch.IsAlive(true))
		{
			Destroy(target);	
		}	
	}
}
