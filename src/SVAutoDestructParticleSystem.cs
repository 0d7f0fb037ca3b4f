/// Add to a prefab if you want it to auto delete itself when its done
/// playing particles.
using UnityEngine;

[RequireComponent (typeof (ParticleSystem))]
public class SVAutoDestructParticleSystem : MonoBehaviour
{
	private void LateUpdate ()
	{
		// when the particle system is done, kill the game object
		if(!GetComponent<ParticleSystem>().IsAlive())
		{
			Destroy(gameObject);
		}
	}
}
